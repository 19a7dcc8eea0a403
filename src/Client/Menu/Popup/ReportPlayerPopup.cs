/*
 * Collects a player report, made of a reason from a fixed list and a free-text description, and
 * posts it as an issue to a YouTrack server. Awake builds the localized reason list and hides the
 * popup. Show resets the fields, subscribes handlers, pushes the selection layer and resolves the
 * reported player's display name, and Close undoes those steps. Confirm is enabled only once both
 * a reason and text exist. HandleConfirm then starts the SendReport coroutine, which builds a JSON
 * body with custom fields, sends it with credentials decrypted from the injected build settings
 * and logs the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Calviren.Platform;
using DG.Tweening;
using Fennelia.BugReporter.YouTrack;
using Fennelia.Utilities;
using Newtonsoft.Json;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.Client.Menu.Popup
{
    public class ReportPlayerPopup : MonoBehaviour
    {
        /// <summary>
        /// Project id written into every report body.
        /// </summary>
        public const string YouTrackPlayerReportingProjectId = "0-8";
        
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private RectTransform _container;
        [SerializeField] private UITextMesh _playerName;
        [SerializeField] private UITextMeshDropdown _reasonDropdown;
        [SerializeField] private UITextMeshInputField _reasonInputText;
        [SerializeField] private UIButton _confirmButton;
        [SerializeField] private UIButton _cancelButton;
        [SerializeField] private UISelectionLayer _selectionLayer;

        [Inject] private IUISelectionLayerStack _selectionLayerStack;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IInputManager _inputManager;
        [Inject] private IUserRelationshipManager _relationshipManager;
        [Inject] private IPlatformUtility _platformUtility;
        [Inject] private IPlatformManager _platformManager;
        [Inject] private IConnectivityManager _connectivityManager;
        [Inject] private IJsonSerializer _jsonSerializer;
        /// <summary>
        /// Three byte arrays passed in order to CryptoUtilities.DecryptFromBytes; the decrypted
        /// text is JSON holding the server URL and token.
        /// </summary>
        [Inject] private byte[][] _buildSettings;
        
        /// <summary>
        /// The user being reported, set by Show and read again when the report is built.
        /// </summary>
        private NativeUserID _userId;
        private CancellationTokenSource _cancellationTokenSource;

        private void Awake()
        {
            gameObject.SetActive( false );

            // Options are added in enum declaration order, and SendReport maps the dropdown index
            // back through the same enum array. Both must keep that order, so index 2 always means
            // Spam.
            ReportReason[] reportReasons = (ReportReason[])Enum.GetValues(typeof(ReportReason));

            System.Collections.Generic.List<UITextMeshDropdown.Option> dropdownOptions = new ();
            foreach (ReportReason reportReason in reportReasons)
            {
                dropdownOptions.Add(new UITextMeshDropdown.Option(_localizationHandler.GetText("Common/ReportPlayerPopup/Reason/" + reportReason), string.Empty));
            }
            _reasonDropdown.SetDropdownOptions(dropdownOptions);
        }

        public async UniTaskVoid Show(NativeUserID userId, InputLevel level = InputLevel.Popup)
        {
            _userId = userId;
            _reasonInputText.InputFieldValue = "";
            _reasonInputText.Text = "";
            // Index -1 means no reason is chosen, which keeps Confirm disabled until the player
            // picks one.
            _reasonDropdown.DropdownValue = -1;
            EvaluateCancelButton();
            gameObject.SetActive( true );
            // Shows a placeholder name until the lookup below returns.
            _playerName.Text = _localizationHandler.GetText( "Common/ReportPlayerPopup/PlayerPrefix", "..." );
            _selectionLayerStack.Push( _selectionLayer );
            
            // The cancel input closes the popup at the given input level; Close removes it through
            // Unregister(this).
            _inputManager.AddInputCallback( level, InputActions.UI.Cancel, Close );
            // Each Show subscribes these handlers and Close removes them, so Show and Close must
            // alternate or the handlers run more than once.
            _reasonInputText.OnInputFieldChanged += HandleInputUpdated;
            _reasonDropdown.OnDropdownValueChanged += HandleDropdownUpdated;
            _inputManager.OnControlsChanged += EvaluateCancelButton;
            _confirmButton.Interactable = false;
            _confirmButton.OnClicked += HandleConfirm;
            _cancelButton.OnClicked += HandleCancel;
            AnimateIn();


            // If the name lookup throws, an error text is shown instead and the popup stays open.
            try
            {
                DecoratedUserName displayUserName = _relationshipManager.GetDisplayUserName( _userId );
                _playerName.Text = _localizationHandler.GetText( "Common/ReportPlayerPopup/PlayerPrefix", displayUserName.ToString().White() );
            }
            catch (Exception e)
            {
                _playerName.Text = _localizationHandler.GetText( "Common/ReportPlayerPopup/PlayerNameError");
                Debug.LogError($"Exception when trying to get decorated name for user {_userId}: {e.Message}");
            }
        }

        private void EvaluateCancelButton()
        {
            // The cancel button is visible only with keyboard and mouse; OnControlsChanged re-runs
            // this when the input mode switches.
            _cancelButton.Active = _inputManager.CurrentInputMode == InputMode.KeyboardMouse;
        }

        private void HandleDropdownUpdated()
        {
            EvaluateConfirmButton();
        }

        private void HandleInputUpdated( IUITextMeshInputField obj )
        {
            EvaluateConfirmButton();
        }

        private void EvaluateConfirmButton()
        {
            // Both a non-empty description and a selected reason (index 0 or more) are required.
            _confirmButton.Interactable = !string.IsNullOrEmpty( _reasonInputText.InputFieldValue ) && _reasonDropdown.DropdownValue >= 0;
        }

        private void HandleConfirm()
        {
            // Also guards the click path, so nothing is sent while the fields are incomplete.
            if( !_confirmButton.Interactable )
            {
                return;
            }

            // Without connectivity, only an error is logged and the popup stays open with its
            // input kept.
            if( _connectivityManager.Status != NetworkConnectivityStatus.Available )
            {
                Debug.LogError( "No Internet access when trying to report player" );
                return;
            }
            StartCoroutine( SendReport() );
            Close();

        }

        private IEnumerator SendReport()
        {
            // The name falls back from the display name's original name, to the user id string, to
            // "???" when both are null or whitespace.
            string userName = _relationshipManager.GetDisplayUserName( _userId ).OriginalName;
            if( string.IsNullOrWhiteSpace( userName ) )
            {
                userName = _userId?.StringValue;
            }

            if( string.IsNullOrWhiteSpace( userName ) )
            {
                userName = "???";
            }

            // DropdownValue is at least 0 here, because HandleConfirm proceeds only when Confirm
            // is interactable.
            var reason = ((ReportReason[]) Enum.GetValues( typeof( ReportReason ) ))[_reasonDropdown.DropdownValue].ToString();

            SerializedYouTrackSettings settings =
                JsonUtility.FromJson<SerializedYouTrackSettings>(
                    CryptoUtilities.DecryptFromBytes( _buildSettings[0], _buildSettings[1], _buildSettings[2] ) );

            RequestBody body = new RequestBody();
            body.project = new RequestBodyProject() { id = YouTrackPlayerReportingProjectId };
            body.summary = userName + " - " + reason;
            body.description = _reasonInputText.InputFieldValue;

            List<CustomField> customFields = new List<CustomField>();

            // User id, platform and vendor fields are added only when the reported user has a
            // non-empty id; Name and Reason are always added.
            if( !string.IsNullOrEmpty( _userId?.StringValue ) )
            {
                _platformUtility.GuessPlatformForUserID( _userId, out var platform, out var vendor );

                customFields.Add( new CustomField() { name = "UserID", type = "SimpleIssueCustomField", value = _userId.StringValue } );
                customFields.Add( new CustomField() { name = "Platform", type = "SimpleIssueCustomField", value = platform.ToString() } );
                customFields.Add( new CustomField() { name = "Vendor", type = "SimpleIssueCustomField", value = vendor.ToString() } );
            }

            customFields.Add( new CustomField() { name = "Name", type = "SimpleIssueCustomField", value = userName } );
            customFields.Add( new CustomField() { name = "Reason", type = "SimpleIssueCustomField", value = reason } );

            // The reporter's network id is included only when non-empty; the reporter's name and
            // platform name are always sent.
            if ( !string.IsNullOrEmpty( _platformUtility.PrimaryUserNetworkIDAsPhotonString ) )
            {
                customFields.Add( new CustomField() { name = "ReporterUserID", type = "SimpleIssueCustomField", value = _platformUtility.PrimaryUserNetworkIDAsPhotonString } );
            }

            customFields.Add( new CustomField() { name = "ReporterName", type = "SimpleIssueCustomField", value = _platformManager.PrimaryUser.Name } );
            customFields.Add( new CustomField() { name = "ReporterPlatform", type = "SimpleIssueCustomField", value = _platformManager.PlatformName } );

            body.customFields = customFields.ToArray();

            var json = _jsonSerializer.ToJson( body );
            // The serializer writes the CustomField member as "type"; this renames every such key
            // to "$type" in the sent JSON.
            json = json.Replace( "\"type\":", "\"$type\":" );

            // The body is posted as JSON, with the decrypted token sent as a bearer credential.
            UnityWebRequest request = UnityWebRequest.Post( new Uri( settings.ServerURL ), json, "application/json" );
            request.SetRequestHeader( "Authorization", "Bearer " + settings.Token );
            request.SetRequestHeader( "Accept", "application/json" );

            yield return request.SendWebRequest();

            // Failures are only logged with the error and the response text; there is no retry,
            // and the player is not told.
            if( request.result != UnityWebRequest.Result.Success )
            {
                Debug.LogError( $"Error when sending player report: {request.error} {request.downloadHandler.text}" );
            }
            else
            {
                Debug.Log( "Sending player report success" );
            }
        }

        private void HandleCancel()
        {
            Close();
        }

        /// <summary>
        /// Undoes everything Show set up and hides the object; TryPop tolerates the layer already
        /// being gone.
        /// </summary>
        private void Close()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
            _reasonInputText.OnInputFieldChanged -= HandleInputUpdated;
            _reasonDropdown.OnDropdownValueChanged -= HandleDropdownUpdated;
            _inputManager.OnControlsChanged -= EvaluateCancelButton;
            _confirmButton.OnClicked -= HandleConfirm;
            _cancelButton.OnClicked -= HandleCancel;
            _selectionLayerStack.TryPop( _selectionLayer );
            _inputManager.Unregister( this );
            gameObject.SetActive( false );
        }

        private void AnimateIn()
        {
            // Killing running tweens first lets a quick reopen restart the animation. The
            // container drops by 15% of the screen height, e.g. 162 units at 1080, then slides to
            // anchored Y 0 while fading in over 0.2 seconds.
            _container.DOKill();
            _canvasGroup.DOKill();
            _canvasGroup.alpha = 0;
            _canvasGroup.DOFade( 1, 0.2f );
            _container.localPosition += Vector3.down * ( Screen.height * 0.15f );
            _container.DOAnchorPosY( 0, 0.2f ).SetEase( Ease.OutCubic );
        }

        /// <summary>
        /// Member names serve as localization key suffixes and as the Reason text sent in the
        /// report, and their order sets the dropdown indices.
        /// </summary>
        private enum ReportReason
        {
            OffensiveName,
            Harassment,
            Spam,
            HateSpeech,
            Cheating,
            Inactivity,
            Other
        }
        
        /// <summary>
        /// Field names become the JSON keys of the request body.
        /// </summary>
        [Serializable]
        private class RequestBody
        {
            public RequestBodyProject project;
            public string summary;
            public string description;
            public CustomField[] customFields;
        }

        [Serializable]
        private class RequestBodyProject
        {
            public string id;
        }

        [Serializable]
        private class CustomField
        {
            public string name;
            public string type;
            public string value;
        }
    }
}
