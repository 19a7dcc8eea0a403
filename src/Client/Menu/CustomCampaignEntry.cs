/*
 * Displays one custom campaign as a menu entry with a cover image held through a ref-counted
 * handle, a title, a description, install text and one action button whose click handler callers
 * set through onClicked. Submit events from UI navigation reach the same handler. SetIsDownloading
 * swaps the button for an installation overlay while a download runs.
 */
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.UI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.Menu
{
    public class CustomCampaignEntry : UITransform, ISubmitHandler
    {
        [SerializeField] private UIRawImage _texture;
        [SerializeField] private UITextMesh _titleText;
        [SerializeField] private UITextMesh _descriptionText;
        [SerializeField] private UIButton _button;

        [SerializeField] UITransform _installationOverlay;
        [SerializeField] UITextMesh _installationText;

        private Fennelia.Utilities.IRefCountedAsset<Texture> _textureRef;

        public Texture texture => _texture.Texture;

        /// <summary>
        /// Releases the previously held handle before taking the new one, so the entry holds at
        /// most one reference at a time, and passing null clears the image. The fitter ratio is
        /// width over height, so a 1920 by 1080 texture gives about 1.78.
        /// </summary>
        public void SetTexture(Fennelia.Utilities.IRefCountedAsset<Texture> textureRef)
        {
            _textureRef?.Release();
            _textureRef = textureRef;
            _texture.Texture = textureRef?.Value;

            if (_texture.Texture != null)
            {
                _texture.GetComponent<UnityEngine.UI.AspectRatioFitter>().aspectRatio = (float)_texture.Texture.width / _texture.Texture.height;
            }
        }

        public string title { get => _titleText.Text; set => _titleText.Text = value; }
        public string description { get => _descriptionText.Text; set => _descriptionText.Text = value; }
        public string button { get => _button.Text; set => _button.Text = value; }

        public string installation { get => _installationText.Text; set => _installationText.Text = value; }

        public Vector3 buttonPosition => _button.Position;

        public Action onClicked { get => _button.OnClicked; set => _button.OnClicked = value; }

        private void Awake()
        {
            _button.SetInputIcon(InputActions.UI.Confirm);
        }

        private void OnDestroy()
        {
            // Returns whatever reference is still held when the entry is destroyed.
            _textureRef?.Release();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // While the button is inactive, as during a download, submit does nothing.
            if (!_button.Active)
                return;
            _button.OnClicked?.Invoke();
        }

        public void SetIsDownloading(bool isDownloading)
        {
            _button.Active = !isDownloading;
            _installationOverlay.Active = isDownloading;
        }
    }
}
