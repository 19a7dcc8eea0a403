/*
 * Drives a loading bar. UpdateProgress clamps the progress, fills the mask and slides a highlight
 * to the fill edge, and shows an optional caption; SetDoneState switches a separate completion
 * object.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Menu
{
    public class LoadingBarVisuals : MonoBehaviour
    {
        [FormerlySerializedAs("Highlight")] [SerializeField]
        private Image _highlight;

        [FormerlySerializedAs("mask")] [SerializeField]
        private Image _mask;

        [FormerlySerializedAs("DoneState")] [SerializeField]
        private GameObject _doneState;

        [SerializeField] private UITextMesh _loadingText;

        private float _progress;

        public void UpdateProgress(float progress, string text = null)
        {
            _progress = Mathf.Clamp(progress, 0f, 1f);
            // At 1 or above the fill and highlight keep their last values; completion is shown
            // only through SetDoneState.
            if (_progress < 1f)
            {
                _mask.fillAmount = _progress;
                UpdateHighlightPos();
            }

            // A null or empty text hides the caption.
            _loadingText.Active = !string.IsNullOrEmpty(text);

            if (_loadingText.Active)
            {
                _loadingText.Text = text;
            }
        }

        public void SetDoneState(bool enabled)
        {
            _doneState.SetActive(enabled);
        }

        private void UpdateHighlightPos()
        {
            var width = _mask.rectTransform.rect.width;
            // Maps 0 to minus half the width and 1 to plus half; a width of 200 at 0.25 gives x =
            // -50. The y value is kept.
            _highlight.rectTransform.localPosition =
                new Vector3(width * _progress - width / 2, _highlight.rectTransform.localPosition.y, 0f);
        }
    }
}
