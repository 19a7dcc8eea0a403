/*
 * Shows a begin-battle notice. Show activates the object, waits 1.2 seconds and writes the
 * localized title at its original scale. After a further second it shrinks the title to zero over
 * 0.2 seconds. When that shrink completes it calls Ready on the battle commands and hides itself,
 * so Ready is sent only after the notice has played.
 */
using System.Collections;
using DG.Tweening;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.Menu
{
    public class BattleStatePopup : MonoBehaviour
    {
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IClientBattleFacade _battleFacade;
        [SerializeField] private UITextMesh _titleText;
        [SerializeField] private CanvasGroup _canvasGroup;

        private Vector3 _startScale;
        
        private void Awake()
        {
            // Saved once so each Show can reset the title after a previous shrink to scale 0.
            _startScale = _titleText.transform.localScale;
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            StartCoroutine(ShowRoutine());
        }

        private IEnumerator ShowRoutine()
        {
            _titleText.gameObject.SetActive(false);
            yield return new WaitForSeconds(1.2f);
            _titleText.gameObject.SetActive(true);
            _titleText.transform.localScale = _startScale;
            _titleText.WriteText(_localizationHandler.GetText("Battle/Notifications/BeginBattle"), 43f);
            _titleText.transform.DOScale(0, 0.2f).SetEase(Ease.InBack).SetDelay(1).OnComplete(() =>
            {
                _battleFacade.Commands.Ready();
                gameObject.SetActive(false);
            });
        }
    }
}
