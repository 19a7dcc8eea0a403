using DG.Tweening;
using SongsOfConquest.Client.MapEntities;
using UnityEngine;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// A side's banner on the battle menus: coloured with its team colour (the team and faction
    /// only pick that colour), faded in and out with the canvas group on its object when it has one.
    /// </summary>
    public class Banner : MonoBehaviour
    {
        [SerializeField] private float _fadeDuration = 0.3f;

        public void Setup(int teamId, int factionIndex, int color)
        {
            foreach (TeamColorController controller in GetComponentsInChildren<TeamColorController>(true))
            {
                controller.Color = color;
            }
        }

        public void Show(bool instant, float delay = 0f)
        {
            gameObject.SetActive(true);
            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group == null)
            {
                return;
            }

            group.DOKill();
            if (instant)
            {
                group.alpha = 1f;
                return;
            }
            group.alpha = 0f;
            group.DOFade(1f, _fadeDuration).SetDelay(delay);
        }

        public void Hide(bool instant)
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            if (instant || group == null || !gameObject.activeInHierarchy)
            {
                if (group != null)
                {
                    group.DOKill();
                    group.alpha = 0f;
                }
                gameObject.SetActive(false);
                return;
            }

            group.DOKill();
            group.DOFade(0f, _fadeDuration).OnComplete(() => gameObject.SetActive(false));
        }
    }
}
