/*
 * Runs the end-of-battle sequence once per battle. A battle result command (after a 2 second
 * delay) or a troop damage signal reports the outcome, and the first decided outcome starts
 * BattleOverRoutine. That routine plays the result sound and can show a slow-motion kill shot. It
 * blends the post-processing volume and animates the victory or defeat UI. After 5 real seconds,
 * or on any key or click through Abort, HandleResultAnimationComplete picks the next step: the
 * main menu, the battle-only summary or the adventure scene. An Async held by the command waiter
 * stays open until that next scene load completes it.
 */
using System.Collections;
using Cinemachine;
using DG.Tweening;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Sound;
using Fennelia.Utilities;
using MoreMountains.Feedbacks;
using SongsOfConquest.Client.Autoplay;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Utilities;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;

namespace SongsOfConquest.Client.Battle.Menu
{
    public class BattleResultMenu : MonoBehaviour
    {
        [SerializeField] private SceneTransitionHandler _transitionHandler;
        
        [Header("Victory")]
        [SerializeField] private UITransform _victoryContainer;
        [SerializeField] private UITextMesh _victoryText;
        [SerializeField] private RectTransform _victoryTextGlow;
        [SerializeField] private CanvasGroup _victoryBackgroundCanvasGroup;
        
        [Header("Defeat")]
        [SerializeField] private UITransform _defeatContainer;
        [SerializeField] private UITextMesh _defeatText;
        [SerializeField] private Volume _postProcessinVolume;
        [SerializeField] private CanvasGroup _defeatTextCanvasGroup;
        [SerializeField] private CanvasGroup _defeatCanvasGroup;

        [Header("Common")]
        [SerializeField] private float _zoomDuration = 0.35f;
        
        [Header("Battle Only")]
        [SerializeField] private CanvasGroup _battleOnlyCanvasGroup;
        [SerializeField] private UIButton _battleOnlyQuickplayButton;
        [SerializeField] private UIButton _battleOnlyMainMenuButton;
        [SerializeField] private BattleOnlyPostBattleCommander _attackerBattleOnlyCommander;
        [SerializeField] private BattleOnlyPostBattleCommander _defenderBattleOnlyCommander;
        
        [Header("Scene references")]
        [SerializeField] private CinemachineVirtualCamera _killCamera;
        [SerializeField] private GameObject _battleHUDContainer;
        [SerializeField] private CameraZoomer _cameraZoomer;
        [SerializeField] private MMTimeManager _mmTimeManager;

        [Inject] private IClientBattleFacade _battleFacade;
        [Inject] private ITutorialManager _tutorialManager;
        [Inject] private BattleSignals _battleSignals;
        [Inject] private IBattleViewManager _battleViewManager;
        [Inject] private IClientSettings _clientSettings;
        [Inject] private ICommandWaiter _commandWaiter;
        [Inject] private IInputManager _inputManager;
        [Inject] private ISoundManager _soundManager;
        [Inject] private GameMode _gameMode;
        [Inject] private IMenuSystem _menuSystem;
        [Inject] private IGame _game;
        [Inject] private NetworkLocation _networkLocation;
        [Inject] private IAsyncTaskProcessor _asyncTaskProcessor;
        [Inject] private ITime _time;
        [Inject] private BattleGamepadTileCursor _gamepadTileCursor;
        
        [InjectOptional] private ILaunchSettings _launchSettings;

        private IBattleResult _battleResult;
        /// <summary>
        /// Set by HandleOutcome to the transform of the damaged troop only when that troop is dead;
        /// null otherwise, which turns off the slow-motion kill shot.
        /// </summary>
        private Transform _latestDamagedTroopTransform;

        /// <summary>
        /// Set when BattleOverRoutine starts so HandleOutcome ignores later outcome reports;
        /// cleared again by the scene loads.
        /// </summary>
        private bool _isPlayingBattleOverRoutine;
        /// <summary>
        /// Guards LoadAdventure and LoadMenuScene against a second scene load.
        /// </summary>
        private bool _isLoadingNextScene;
        /// <summary>
        /// Created in BattleOverRoutine and handed to the command waiter with a float.MaxValue
        /// timeout; completed and cleared during the next scene load.
        /// </summary>
        private Async _loadNextSceneAsync;
        /// <summary>
        /// Written only by ShowResultUI and read by ShowBattleOnlyMenu, so it stays false when the
        /// debug setting disables the victory popup.
        /// </summary>
        private bool _isVictory;
        /// <summary>
        /// Lets Abort run only once even if a key press and a click both arrive.
        /// </summary>
        private bool _isAborting;

        private void Awake()
        {
            // Each subscription here is removed in OnDestroy; keep the two lists paired.
            _battleFacade.Commands.OnBattleResult += HandleBattleResult;
            _battleSignals.OnTroopDamage += HandleTroopDamage;

            _battleOnlyMainMenuButton.OnClicked += HandleBOMainMenuClicked;
            _battleOnlyQuickplayButton.OnClicked += HandleBOQuickplayClicked;

            _killCamera.gameObject.SetActive(false);
            _isPlayingBattleOverRoutine = false;

            _victoryContainer.gameObject.SetActive(false);
            _defeatContainer.gameObject.SetActive(false);

            _battleOnlyCanvasGroup.gameObject.SetActive(false);

            _isAborting = false;
        }

        private void OnDestroy()
        {
            _battleFacade.Commands.OnBattleResult -= HandleBattleResult;
            _battleSignals.OnTroopDamage -= HandleTroopDamage;

            _battleOnlyMainMenuButton.OnClicked -= HandleBOMainMenuClicked;
            _battleOnlyQuickplayButton.OnClicked -= HandleBOQuickplayClicked;

            _inputManager.Unregister(this);
        }

        private void ShowResultUI(bool isVictory)
        {
            _gamepadTileCursor.ForceHide();
            _victoryContainer.gameObject.SetActive(isVictory);
            _defeatCanvasGroup.gameObject.SetActive(!isVictory);

            _defeatContainer.gameObject.SetActive(!isVictory);
            _isVictory = isVictory;

            if (isVictory)
            {
                _victoryText.alpha = 0;
                _victoryText.AnchoredPosition = new Vector2(-550, 0);
                _victoryBackgroundCanvasGroup.alpha = 0;
                // The 0.7 second delay uses the injected time source, and the tweens inside use
                // SetUpdate(true) so they run on unscaled time while slow motion lowers the time
                // scale.
                _asyncTaskProcessor.Delay(0.7f, _time).Wait(() =>
                {
                    // The delay can end after this component is destroyed; Unity's null check then
                    // skips the tweens.
                    if(_victoryText == null)
                        return;
                    
                    _victoryText.rectTransform.DOAnchorPosX(0, 0.15f).SetDelay(0.3f).SetUpdate(true);
                    _victoryText.DOFade(1, 0.15f).SetUpdate(true).SetDelay(0.3f);
                    _victoryBackgroundCanvasGroup.DOFade(0.5f, 0.15f).SetDelay(0.3f).SetUpdate(true);

                    // The glow starts one screen width to the left, in the text's local units, and
                    // sweeps to the same distance on the right: with a 1920 px screen and text
                    // scale 2 it moves from -960 to 960 over 0.6 seconds.
                    _victoryTextGlow.anchoredPosition = Vector2.left * Screen.width / _victoryText.transform.localScale.x;
                    _victoryTextGlow.DOAnchorPosX((Screen.width / _victoryText.transform.localScale.x), 0.6f).SetUpdate(true).SetDelay(0.6f);

                    _victoryText.MonoTransform.DOPunchScale(Vector3.one * 0.9f, 0.3f, 10).SetUpdate(true).SetDelay(1);
                });
            }
            else
            {
                // Over 2 seconds the defeat text shrinks from scale 4 to 3, both groups fade in,
                // and character spacing falls from 30 to 0.
                int animTime = 2;
                _defeatText.transform.localScale = Vector3.one * 4;
                _defeatTextCanvasGroup.alpha = 0;
                _defeatCanvasGroup.alpha = 0;

                _defeatText.transform.DOScale(3f, animTime);
                _defeatTextCanvasGroup.DOFade(1f, animTime);
                _defeatCanvasGroup.DOFade(1f, animTime);
                DOTween.To(() => 30f, x => _defeatText.characterSpacing = x, 0, animTime);
            }
        }

        private void HandleResultAnimationComplete()
        {
            // Checked in order: a full autoplayer returns to the main menu, battle-only mode shows
            // the summary, and every other case returns to the adventure.
            if (_launchSettings != null && _launchSettings.AutoplayerType == AutoplayerType.Full)
            {
                LoadMenuScene(SceneType.MainMenu);
                return;
            }

            if (_gameMode == GameMode.BattleOnly)
            {
                ShowBattleOnlyMenu();
                return;
            }

            LoadAdventure();
        }

        private void ShowBattleOnlyMenu()
        {
            int localTeamId = _battleFacade.Teams.LocalTeamIdInControl;
            // If the local team attacked, the attacker won exactly when the local side won;
            // otherwise the attacker won exactly when the local side lost. For example, a local
            // defender with _isVictory false gives victoriousAttacker true.
            bool victoriousAttacker = _battleFacade.Commanders.Attacker.TeamId == localTeamId ? _isVictory : !_isVictory;
            _attackerBattleOnlyCommander.SetupCommander(_battleFacade.Commanders.Attacker, true, victoriousAttacker);
            _defenderBattleOnlyCommander.SetupCommander(_battleFacade.Commanders.Defender, false, !victoriousAttacker);

            _battleOnlyCanvasGroup.alpha = 0;
            _battleOnlyCanvasGroup.gameObject.SetActive(true);
            _victoryText.Active = false;
            _defeatText.Active = false;
            _battleOnlyCanvasGroup.DOFade(1, 0.2f);
        }

        private void HandleBOMainMenuClicked()
        {
            LoadMenuScene(SceneType.MainMenu);
        }

        private void HandleBOQuickplayClicked()
        {
            LoadMenuScene(SceneType.BattleOnlyQuickPlayScene);
        }

        // Leaves the battle and setups up a new Unity Scene (scene swap)
        private void LoadMenuScene(SceneType sceneType)
        {
            // Only the first call proceeds; the flag is not cleared here, so later clicks or an
            // Abort after this do nothing.
            if(_isLoadingNextScene)
                return;
            _isPlayingBattleOverRoutine = false;
            _soundManager.PostEvent("BattleSlowmotionStop");
            _isLoadingNextScene = true;
            // Puts the time scale back to 1, undoing the slow motion from BattleOverRoutine before
            // the screen fades.
            _mmTimeManager.OnTimeScaleEvent(MMTimeScaleMethods.For, 1f, 0f, false, 0.5f, false);
            _mmTimeManager.SetNormalTimeScale(1f);
            
            _transitionHandler.TransitionToDark().Wait(() =>
            {
                _postProcessinVolume.weight = 0;
                // Releases the command waiter before the game is abandoned and the new scene is
                // loaded.
                _loadNextSceneAsync?.Complete();
                _loadNextSceneAsync = null;
                _menuSystem.AbandonGame(_game, sceneType);
            });
        }
        
        // Leaves the battle and setups up a zenject sub-container (scene change)
        private void LoadAdventure()
        {
            // Shares the guard with LoadMenuScene, so only one of the two loads can ever start.
            // Unlike that method, it keeps _isPlayingBattleOverRoutine set until the load
            // finishes.
            if(_isLoadingNextScene)
                return;
            _soundManager.PostEvent("BattleSlowmotionStop");
            _isLoadingNextScene = true;
            _mmTimeManager.OnTimeScaleEvent(MMTimeScaleMethods.For, 1f, 0f, false, 0.5f, false);
            _mmTimeManager.SetNormalTimeScale(1f);

            _transitionHandler.TransitionToDark().Wait( () =>
            {
                _postProcessinVolume.weight = 0;
                SceneLoaderOptions loaderOptions = new SceneLoaderOptions
                {
                    UseLoadingScreen = true
                };
                // The installer passes battle state into the adventure container; the battle
                // result is bound only if a result command arrived, so an outcome seen only
                // through troop damage leaves it unbound.
                _menuSystem.SceneLoader.Load(SceneType.Adventure, loaderOptions, (DiContainer container) =>
                {
                    if(_battleResult is not null)
                        container.Bind<IBattleResult>().FromInstance(_battleResult).AsSingle();

                    container.Bind<IGame>().FromInstance(_game).AsSingle();
                    container.Bind<GameMode>().FromInstance(_gameMode).AsSingle();
                    container.Bind<NetworkLocation>().FromInstance(_networkLocation).AsSingle();
                }).Wait(() =>
                {
                    _isPlayingBattleOverRoutine = false;
                    
                    // Completes the waiter only if it is still open, then drops the reference.
                    if(_loadNextSceneAsync != null && !_loadNextSceneAsync.IsCompleted)
                    {
                        _loadNextSceneAsync.Complete();
                        _loadNextSceneAsync = null;
                    }
                });
            });
        }
        
        private void HandleBattleResult(IBattleResult result)
        {
            // Stored for the adventure container binding in LoadAdventure.
            _battleResult = result;
            StartCoroutine(DelayedResult(result));
        }

        private IEnumerator DelayedResult(IBattleResult result)
        {
            // Scaled-time wait, so a troop damage signal that decides the battle usually starts
            // the routine first and this report is then ignored by HandleOutcome.
            yield return new WaitForSeconds(2f);
            // Chooses the statistics of the team the local player controls, so the outcome shown
            // is always from the local side.
            var localPlayerStats = result.Statistics.Attacker.TeamId == _battleFacade.Teams.LocalTeamIdInControl
                ? result.Statistics.Attacker : result.Statistics.Defender;
            HandleOutcome(localPlayerStats.Outcome, -1);
        }
        
        private void Abort()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, which
            // stops input callbacks that fire after destruction.
            if(_isAborting || this == null)
                return;
            _isAborting = true;
            // Stops BattleOverRoutine's 5 second wait so HandleResultAnimationComplete is not
            // called a second time when the routine resumes.
            StopAllCoroutines();
            HandleResultAnimationComplete();
        }

        private IEnumerator BattleOverRoutine(BattleOutcome outcome)
        {
            if(outcome == BattleOutcome.Victory)
            {
                _soundManager.PostEvent("Battle_Victory");
            }
            else if(outcome == BattleOutcome.Defeat)
            {
                _soundManager.PostEvent("Battle_Defeat");
            }

            _loadNextSceneAsync = new Async();
            // Registered with no practical timeout; LoadMenuScene or LoadAdventure completes it.
            _commandWaiter.Wait(_loadNextSceneAsync, GetType().Name, float.MaxValue);
            
            
            // Any key or mouse click skips the remaining wait; HandleOutcome cleared all earlier
            // input registrations just before this.
            _inputManager.AddInputCallback(InputLevel.Menu, new AnyKeyCallback(Abort), new AnyMouseClickCallback(Abort));

            
            _isPlayingBattleOverRoutine = true;
            // The kill shot needs both the setting and a transform of a troop that died from the
            // deciding blow.
            if (_clientSettings.BattleSlowmotionExit && _latestDamagedTroopTransform != null)
            {
                _soundManager.PostEvent("BattleSlowmotionStart");
                // Time first drops to 0 and is then set to 0.3, giving a brief freeze before the
                // slowed kill shot.
                _mmTimeManager.OnTimeScaleEvent(MMTimeScaleMethods.For, 0.0f, 0.1f, false, 0.0f, false);
                _mmTimeManager.SetNormalTimeScale(0f);

                _killCamera.gameObject.SetActive(true);
                _killCamera.Follow = _latestDamagedTroopTransform;
                _killCamera.LookAt = _latestDamagedTroopTransform;
                _cameraZoomer.EnableZoom = false;
                CurvedWorld.Update(new CurvedWorld.Settings()
                {
                    enable = true,
                    start = 16.7f,
                    stop = 21.9f,
                    curve = 1.95f
                });
                // Fog start and end distances tween to 40 and 60 over _zoomDuration, 0.35 seconds
                // by default.
                DOTween.To(()=> RenderSettings.fogStartDistance, x=> RenderSettings.fogStartDistance = x, 40, _zoomDuration);
                DOTween.To(()=> RenderSettings.fogEndDistance, x=> RenderSettings.fogEndDistance = x, 60, _zoomDuration);
                _mmTimeManager.OnTimeScaleEvent(MMTimeScaleMethods.For, 0.3f, 5.0f, true, 0.5f, false);
                _mmTimeManager.SetNormalTimeScale(0.3f);
            }

            // Victory fades the volume out to 0 over 1 second; any other decided outcome fades it
            // in to full weight.
            int weight = outcome == BattleOutcome.Victory ? 0 : 1;
            DOTween.To(()=> _postProcessinVolume.weight, x=> _postProcessinVolume.weight = x, weight, 1);

            if (!_clientSettings.Debug.DisableBattleVictoryPopup)
            {
                // Any outcome other than Victory shows the defeat UI.
                ShowResultUI(outcome == BattleOutcome.Victory);
            }
            
            // Real-time wait, so the slowed time scale does not stretch the 5 seconds.
            yield return new WaitForSecondsRealtime(5f);
            HandleResultAnimationComplete();
        }

        private void HandleTroopDamage(DamagePayload damagePayload)
        {
            // Damage signals carry the battle outcome, so the killing blow can end the battle
            // without waiting for the result command.
            HandleOutcome(damagePayload.BattleOutcome, damagePayload.DamagedTroopId);
        }
        
        private void HandleOutcome(BattleOutcome outcome, int damagedTroopId)
        {
            // Undecided reports are ignored, and so is every report after the routine has started.
            if(outcome != BattleOutcome.Undecided && !_isPlayingBattleOverRoutine)
            {
                _tutorialManager.ForceHide();
                
                // The object must be active before StartCoroutine below, because Unity cannot
                // start coroutines on an inactive GameObject.
                gameObject.SetActive(true);
                _battleHUDContainer.SetActive(false);

                var troopState = _battleFacade.Troops.Get(damagedTroopId);
                if (troopState != null && !troopState.GetIsAlive())
                {
                    var troopView = _battleViewManager.GetTroopView(damagedTroopId);
                    _latestDamagedTroopTransform = troopView.ContainerTransform.MonoTransform;
                }
                else
                {
                    _latestDamagedTroopTransform = null;
                }
                
                _menuSystem.CloseMenu();
                _menuSystem.HideCodex();
                // Clears existing input registrations so that only the Abort callbacks added by
                // BattleOverRoutine respond.
                _inputManager.UnregisterAll();
                StartCoroutine(BattleOverRoutine(outcome));
            }
        }
    }
}
