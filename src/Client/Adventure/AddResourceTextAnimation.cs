/*
 * Shows an amount as floating text that rises and fades out over two seconds, then destroys its
 * own GameObject when the rise tween completes.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using DG.Tweening;
using TMPro;

namespace SongsOfConquest.Client.Adventure
{
    public class AddResourceTextAnimation : MonoBehaviour
    {
        [SerializeField]
        private UITextMesh      _text;

        private const float yMovement = 35 * -1f;
        private const float duration = 2f;
        
        public void StartAnimation(int amount)
        {
            _text.Text = amount.ToString();
            
            // The rise distance scales with font size; e.g. a font size of 12 lifts the text 36
            // units.
            var offset = _text.fontSize * 3;
            base.transform.DOLocalMoveY(base.transform.localPosition.y + offset, duration).SetEase(Ease.OutQuart).onComplete += HandleComplete;
            _text.DOFade(0, duration).SetEase(Ease.InQuart);
        }
        
        private void HandleComplete()
        {
            Destroy(this.gameObject);
        }
    }
}
