/*
 * Shows a countdown panel for the local team's adventure turn, but only in games with at least two
 * human-controlled teams. The remaining time is counted down each frame from unscaled delta time
 * and corrected whenever an "AdvTurnTimerSync" network message arrives. The panel pops in below 90
 * seconds and goes into a looping glow-and-sound stress state below 30. It is hidden by a new
 * turn, by turn times being off or it not being the local team's turn, by a sync above 90 seconds,
 * or by an end-turn message naming the local team. Sounds are skipped once the local team is ready
 * to end its turn.
 */
using System.Globalization;
using System.Linq;
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Sound;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class AdventureTurnTimerHUD : MonoBehaviour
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
    private IClientAdventureFacade _adventureFacade;
    [Inject]
    private SoundManager _soundManager;
    [Inject]
    private IMenuSystemManager _menuSystemManager;
    [Inject]
    private IGame _game;
    private INetworkClient _networkClient;
    /// <summary>
    /// Starts at float.MaxValue so the panel stays hidden until a sync message supplies the real
    /// remaining time.
    /// </summary>
    private float _timeLeft = float.MaxValue;
    /// <summary>
    /// float.MaxValue means no repeat stress sound is pending; StartStressing sets it to 10 and
    /// StopStressing restores it.
    /// </summary>
    private float _timeUntilExtraStressSound = float.MaxValue;
    
    private void Awake()
    {
        // The object is destroyed before anything is subscribed, which is why OnDestroy checks
        // _networkClient for null.
        if (_adventureFacade.Teams.HumanControlledTeamsCount < 2)
        {
            Destroy(gameObject);
            return;
        }
        
        _container.gameObject.SetActive(false);
        _networkClient = _game.client.Context.GetInstance<INetworkClient>();
        _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
        _adventureFacade.Commands.OnMapSettingsUpdated += HandleMapSettingsUpdated;
        _networkClient.onMessageReceived += HandleMessageReceived;
    }

    private void OnDestroy()
    {
        _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
        _adventureFacade.Commands.OnMapSettingsUpdated -= HandleMapSettingsUpdated;
        if (_networkClient != null)
        {
            _networkClient.onMessageReceived -= HandleMessageReceived;
        }
    }

    private void Update()
    {
        // The countdown only runs while it is the local team's turn and the timer system is
        // active, so other teams' turns are not subtracted.
        if (!_adventureFacade.Teams.IsCurrentLocal || !AdventureTurnTimerManager.IsSystemActive(_adventureFacade))
        {
            return;
        }

        _timeLeft -= Time.unscaledDeltaTime;
        // The activeSelf check keeps the show sound and pop animation from replaying every frame.
        if (_timeLeft < 90f && !_container.gameObject.activeSelf)
        {
            Show();
        }

        if (_timeLeft < 30f)
        {
            if (_stressSequence == null)
            {
                StartStressing();
            }
            
            // repeat stress sound every 10 seconds while stressing
            _timeUntilExtraStressSound -= Time.unscaledDeltaTime;
            // Example: stressing starts at 29.9 s with the counter at 10, so the sound repeats
            // near 19.9 s and 9.9 s; no repeats happen once time reaches 0.
            if (_timeUntilExtraStressSound <= 0f && _timeLeft > 0)
            {
                _timeUntilExtraStressSound = 10f;
                PlaySound("Common_TurnTimerStartStressing");
            }
        }

        UpdateTimerDisplay();
    }

    private void HandleNewTurn(OnNewTurnPayload _)
    {
        Hide();
    }

    private void HandleMapSettingsUpdated()
    {
        if (!_adventureFacade.MapSettings.TurnTimesEnabled || !_adventureFacade.Teams.IsCurrentLocal)
        {
            Hide();
        }
    }

    private void HandleMessageReceived(NetworkMessage message)
    {
        if (message.Identifier == "AdvTurnTimerSync")
        {
            // Invariant culture makes a dot decimal separator parse on any locale; data that does
            // not parse is ignored.
            if (float.TryParse(message.DataString, NumberStyles.Float, CultureInfo.InvariantCulture, out var timeLeft))
            {
                _timeLeft = timeLeft;
                // Hide also stops any running stress loop.
                if (_timeLeft > 90f)
                {
                    Hide();
                }
            }
        }
        else if (message.Identifier == "AdvTurnTimerEndTurn")
        {
            // The data is a comma-separated list of team ids matched as whole strings, so id "1"
            // does not match "12".
            if (message.DataString.Split(',').Contains(_adventureFacade.Teams.LocalTeamInControlId.ToString()))
            {
                _menuSystemManager.AdventureMenusystem.HideAll();
                // The main menu is left open while the bug reporter is showing.
                if (!_menuSystemManager.Main.IsOpen<SongsOfConquest.Client.Menu.BugReporting.IBugReporterController>())
                {
                    _menuSystemManager.Main.CloseMenu();
                }

                Hide();
            }
        }
    }
    
    private void Show()
    {
        PlaySound("Common_TurnTimerShow");
        _timerText.Active = true;
        // Kills a pending hide tween whose OnComplete would otherwise deactivate the panel right
        // after it is shown.
        _container.DOKill();
        _container.gameObject.SetActive(true);
        _container.transform.localScale = Vector3.zero;
        _container.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
    }

    private void Hide()
    {
        StopStressing();
        _timerText.Active = false;
        // Deactivation waits until the 0.2 s shrink has finished.
        _container.transform.DOScale(0, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
        {
            _container.gameObject.SetActive(false);
        });
    }

    private void StartStressing()
    {
        PlaySound("Common_TurnTimerStartStressing");
        // Fades the glow to 0.8 after a 0.3 s delay, then back to 0.1, looping forever until
        // StopStressing kills it.
        _stressSequence = DOTween.Sequence()
            .Append(_glow.DOFade(0.8f, 0.3f).SetDelay(0.3f))
            .Append(_glow.DOFade(0.1f, 0.3f)).SetLoops(-1);
        _timeUntilExtraStressSound = 10f;
    }

    private void StopStressing()
    {
        if (_stressSequence != null)
        {
            _stressSequence.Kill();
            _stressSequence = null;
            _glow.DOFade(0.1f, 0.1f);
        }
        
        _timeUntilExtraStressSound = float.MaxValue;
    }

    private void UpdateTimerDisplay()
    {
        // One second is added so the display rounds up: 0.4 s shows 00:01 and 59.5 s shows 01:00.
        // The stress colour appears once _timeLeft is 29 or less.
        float time = _timeLeft + 1f;
        _timerText.color = time > 30f ? _normalTextColor : _stressTextColor;
        // The clamp keeps the text within two minute digits (5999 s is 99:59) and shows 00:00 for
        // negative time or the initial float.MaxValue.
        var timeToShow = Mathf.Clamp(time, 0, 5999f);
        string minutes = Mathf.FloorToInt(timeToShow / 60).ToString("D2");
        string seconds = Mathf.FloorToInt(timeToShow % 60).ToString("D2");
        _timerText.Text = $"{minutes}:{seconds}";
    }

    private void PlaySound(string key)
    {
        if (!_adventureFacade.Teams.GetTurnData(_adventureFacade.Teams.LocalTeamInControlId).IsReadyToEndTurn)
        {
            _soundManager.PostEvent(key);
        }
    }
}
