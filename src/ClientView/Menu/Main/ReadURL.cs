/*
 * Shows a changelog fetched from the web in the main menu. On Start it builds the URL from the
 * first two dot-separated parts of SystemInfo.Version, or uses the latest-changelog URL, and
 * starts a coroutine that downloads the page, waiting first if the player is on a gamepad.
 * SetChangelogText cuts the changelog out of the downloaded HTML and rewrites its tags as rich
 * text for webText. The request step and the parse step share the _error flag, which decides
 * whether the link button is shown; clicking that button opens the changelog menu.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.Networking;
using WebSocketSharp;
using Zenject;

namespace SongsOfConquest.ClientView.Menu.Main
{
    public class ReadURL : MonoBehaviour
    {
        [SerializeField] private string _latestChangelogURL = string.Empty;
        [SerializeField] private string _specificChangelogURLPrefix = string.Empty;
        [SerializeField] private float _gamepadDelaySeconds;
        [SerializeField] private UITextMesh webText;
        [SerializeField] private UITextMesh _sourceText;
        [SerializeField] private ChangelogMenu _changelogMenu = null;
        [SerializeField] private UIButton _changeLogLinkbutton = null;
        [Inject] private IInputManager _inputManager;
        
        private bool _error = false;
        private string _url;
        private string _errorText = string.Empty;
        private string _displayText = string.Empty;
        
        private void Start()
        {
            // For example "1.4.2" splits into "1", "4" and "2", giving the prefix followed by "14"
            // with no separator. An empty version splits into a single empty part and falls back
            // to the latest URL.
            var versionString = SystemInfo.Version.Split(".");
            if (versionString.Length > 1 && SystemInfo.Version != string.Empty)
            {
                _url = _specificChangelogURLPrefix + versionString[0] + versionString[1];
            }
            else
            {
                _url = _latestChangelogURL;
            }
            ReadChangelog();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the handler attached only while
        /// this object is active.
        /// </summary>
        public void OnEnable()
        {
            _changeLogLinkbutton.OnClicked += HandleClicked;
        }
        
        public void OnDisable()
        {
            _changeLogLinkbutton.OnClicked -= HandleClicked;
        }

        public void HandleClicked()
        {
            _changelogMenu.Open();
        }

        private void ReadChangelog()
        {
            StartCoroutine(WebRequest());
        }
        
        /// <summary>
        /// The wait happens only when the input mode is Gamepad and the delay is above zero;
        /// otherwise the request starts at once.
        /// </summary>
        private IEnumerator WebRequest()
        {
            if (_inputManager.CurrentInputMode == InputMode.Gamepad && _gamepadDelaySeconds > 0.0f)
            {
                yield return new WaitForSeconds(_gamepadDelaySeconds);
            }

            string sendText = string.Empty;
            using (UnityWebRequest webRequest = UnityWebRequest.Get(_url))
            {
                // Suspends the coroutine until the request finishes. The using block disposes the
                // request after the result has been read.
                yield return webRequest.SendWebRequest();
                // Results not listed here leave sendText empty and _error unchanged.
                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                        Debug.Log("<color=orange>Connection error: </color>" + _url);
                        _error = true;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.Log("<color=orange>Changelog page not found: </color>" + _url); 
                        _error = true;
                        break;
                    case UnityWebRequest.Result.Success:
                        sendText = webRequest.downloadHandler.text;
                        break;
                }
            }
            // A successful request with an empty body leaves _error false, so the button stays
            // visible but webText is not set.
            if (!sendText.IsNullOrEmpty())
            {
                SetChangelogText(sendText);
            }
            else
            {
                _changeLogLinkbutton.gameObject.SetActive(!_error);
            }
        }
        
        private void SetChangelogText(string downloadedText)
        {
            _errorText = "<error>Could not load latest changelog from web</error>";

            _sourceText.Text = "Source: " + _url;
            // The changelog is the piece between the first and second "***" markers. "a***b***c"
            // gives three pieces and "b" is kept; a single marker gives two pieces, so changelog
            // is empty and is treated as an error below.
            var splitString = downloadedText.Split(new[] { "***" }, StringSplitOptions.None);
            string changelog = splitString.Length > 2 ? splitString[1] : string.Empty;
            downloadedText = string.Empty;
            for(int i = 0; i < splitString.Length; i++)
            {
                splitString[i] = string.Empty;
            }
            // This is a case-sensitive check; a page without the word "Changelog" in that piece is
            // rejected.
            if(changelog.Contains("Changelog"))
            {
                _displayText = changelog.Replace("</h3>", "</hl><br>");
                _displayText = _displayText.Replace("</p>", "<br>");
                _displayText = _displayText.Replace("</h2>", "</hl><br>");
                _displayText = _displayText.Replace("<h2 style=\"white-space:pre-wrap;\">", "<hl>");
                _displayText = _displayText.Replace("<h3 style=\"white-space:pre-wrap;\">", "<hl>");
                _displayText = _displayText.Replace("<em>", "<low>");
                _displayText = _displayText.Replace("</em>", "</low><br>");
                _displayText = _displayText.Replace("<li>", "• <indent=3%>");
                _displayText = _displayText.Replace("</li>", "<indent=0>");
                _displayText = _displayText.Replace("<p class=\"\" style=\"white-space:pre-wrap;\">", "");
                _displayText = _displayText.Replace("<ul data-rte-list=\"default\">", "");
                _displayText = _displayText.Replace("</ul>", "");
                _displayText = _displayText.Replace("&amp;", "&");
                // Bold
                _displayText = _displayText.Replace("<strong>", "<b>");
                _displayText = _displayText.Replace("</strong>", "</b>");
                _displayText = _displayText.Replace("<p class=\"\" data-rte-preserve-empty=\"true\" style=\"white-space:pre-wrap;\">", "");
                _displayText = _displayText.Replace("• <indent=3%>—", "<indent=3%>—<indent=6%>");
                _displayText = _displayText.Replace("<h1 style=\"white-space:pre-wrap;\">", "");
                _displayText = _displayText.Replace("</h1>", "<br>");
            
                // Adds trailing blank lines after the last entry.
                _displayText += "<br><br><br>";
            }
            else
            {
                Debug.Log("<color=orange>Did find URL but it does not have correct info, source: </color>" + _url);
                _error = true;
            }
            // _error is never cleared, so once any step fails, the button stays hidden and the
            // error text is shown.
            _changeLogLinkbutton.gameObject.SetActive(!_error);
            webText.text = _error ? _errorText : _displayText;
        }
    }
}
