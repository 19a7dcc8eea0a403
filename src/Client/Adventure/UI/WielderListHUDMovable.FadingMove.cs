/*
 * Animates a portrait from one transform's position to another's while it scales up and fades out,
 * then hides itself and completes the returned Async. A caller can wait on that Async to learn
 * when the 0.35-second move ends.
 */
using Fennelia.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure.UI
{
    public partial class WielderListHUDMovable : MonoBehaviour
    {
        [SerializeField]
        private Image _portrait;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private RectTransform _thisRectTransform;


        public Fennelia.Utilities.Async MoveWielder(Sprite portrait, Transform origin, Transform target)
        {
            float duration = .35f;
            Fennelia.Utilities.Async async = new Fennelia.Utilities.Async();

            gameObject.SetActive(true);

            _portrait.sprite = portrait;

            _thisRectTransform.position = origin.position;

            // Stops any running move or scale tween, so a repeated call restarts from the origin.
            _thisRectTransform.DOKill();
            _thisRectTransform.DOMove(target.position, duration);

            _thisRectTransform.localScale = Vector3.one;
            _thisRectTransform.DOScale(1.7f, duration);

            // Completing the pending fade fires its OnComplete, which completes the earlier Async
            // and deactivates the object; the next line reactivates it.
            _canvasGroup.DOKill(true);
            gameObject.SetActive(true);
            _canvasGroup.alpha = 1;
            _canvasGroup.DOFade(0, duration).OnComplete(() =>
            {
                async.Complete();
                this.gameObject.SetActive(false);
            });

            return async;
        }
    }
}
