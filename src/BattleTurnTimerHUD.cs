/*
 * Shows the battle turn countdown, read each frame from the turn timer manager. The panel pops in
 * below 45 seconds, and a looping glow with a sound starts below 15. A new battle turn hides the
 * panel and stops the glow. The panel's active state and a null stress sequence act as guards, so
 * Show and StartStressing each run once per turn.
 */
using DG.Tweening;
using Fennelia.Sound;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BattleTurnTimerHUD : MonoBehaviour
{
    [SerializeField]
    private UITextMesh _timerText;
    [SerializeField]
    private Image _glow;
    [SerializeField]
    private Transform _container;
    [SerializeField]
    private Color _normalTextColor;
    [SerializeField]
    private Color _stressTextColor;
    
    private Sequence _stressSequence;
    [Inject]
    private IBattleTurnTimerManager _battleTurnTimerManager;
    [Inject]
    private IClientBattleFacade _battleFacade;
    [Inject]
    private SoundManager _soundManager;

    private void Awake()
    {
        _container.gameObject.SetActive(false);
        _battleFacade.Commands.OnNewTurn += HandleNewTurn;
    }

    private void OnDestroy()
    {
        _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
    }

    private void Update()
    {
        // Nothing is stored locally, so the display always matches the manager's current value.
        float timeLeft = _battleTurnTimerManager.TimeLeftInSeconds();
        if (timeLeft < 45)
        {
            if (!_container.gameObject.activeSelf)
            {
                Show();
            }
        }

        if (timeLeft < 15)
        {
            if (_stressSequence == null)
            {
                StartStressing();
            }
        }
        
        UpdateTimer(timeLeft);
    }

    private void HandleNewTurn(OnNewTurnPayload _)
    {
        Hide();
    }

    private void Show()
    {
        _soundManager.PostEvent("Common_TurnTimerShow");
        _timerText.Active = true;
        // Kills a pending hide tween so its OnComplete cannot deactivate the panel that was just
        // shown.
        _container.DOKill();
        _container.gameObject.SetActive(true);
        _container.transform.localScale = Vector3.zero;
        _container.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
    }

    private void Hide()
    {
        StopStressing();
        _timerText.Active = false;
        _container.transform.DOScale(0, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
        {
            _container.gameObject.SetActive(false);
        });
    }

    private void StartStressing()
    {
        _soundManager.PostEvent("Common_TurnTimerStartStressing");
        // Fades to 0.8 after a 0.3 s delay, then back to 0.1, looping until StopStressing kills
        // it.
        _stressSequence = DOTween.Sequence()
            .Append(_glow.DOFade(0.8f, 0.3f).SetDelay(0.3f))
            .Append(_glow.DOFade(0.1f, 0.3f)).SetLoops(-1);
    }

    private void StopStressing()
    {
        if (_stressSequence != null)
        {
            _stressSequence.Kill();
            _stressSequence = null;
            _glow.DOFade(0.1f, 0.1f);
        }
    }

    private void UpdateTimer(float totalTimeInSeconds)
    {
        // Example: 14.2 s becomes 15.2, shown as 00:15 in the normal colour; 13.9 s becomes 14.9,
        // shown as 00:14 in the stress colour; negative time shows 00:00.
        if (totalTimeInSeconds < 0)
        {
            totalTimeInSeconds = 0;
        }
        else
        {
            // add a second so that the final second is displayed
            totalTimeInSeconds += 1;
        }
        
        _timerText.color = totalTimeInSeconds > 15 ? _normalTextColor : _stressTextColor;
        string minutes = Mathf.FloorToInt(totalTimeInSeconds / 60).ToString("D2");
        string seconds = Mathf.FloorToInt(totalTimeInSeconds % 60).ToString("D2");
        _timerText.Text = $"{minutes}:{seconds}";
    }
}
