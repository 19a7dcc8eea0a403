using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Sets the text of the label beside it from a localization key when enabled; disabled, it
    /// leaves the label to whoever sets it.
    /// </summary>
    public class UITextMeshLocalization : MonoBehaviour
    {
        [SerializeField] private string _key;
        [SerializeField] private UITextMesh _text;
        [InjectOptional] private ILocalizationHandler _localizationHandler;

        private void OnEnable()
        {
            if (_localizationHandler != null && !string.IsNullOrEmpty(_key))
            {
                _text.Text = _localizationHandler.GetText(_key);
            }
        }
    }
}
