/*
 * Plays a campaign level's intro or outro video and then moves on to the next menu scene. Start
 * picks the video from the injected campaign data and, once scene loading is done, posts the
 * matching sound event and starts playback. When no video is set, Start goes straight to the
 * finish step. Video events reveal the display on the first frame and run the finish step at the
 * end. The finish step unregisters input and loads credits, reward or the campaign map, depending
 * on the level and the player stats. Update lets the player skip by holding any input.
 */
using RenderHeads.Media.AVProVideo;
using SongsOfConquest.Client;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using System.IO;
using System.Linq;
using Fennelia.Sound;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.Menu.Cutscenes
{
    public class CutscenePlayer : MonoBehaviour
	{
		/// <summary>
		/// Holding any input for longer than this stops the video.
		/// </summary>
		public const float SecondsButtonHeldToSkip = 1.5f;

        [FormerlySerializedAs("HoldIndicator")] [SerializeField] private GameObject _holdIndicator;
		[SerializeField] private UnityEngine.UI.Image _holdTicker;

		[Inject] private CanvasRenderer _canvasRenderer = null;
        [Inject] private IVideoPlayer _videoPlayer = null;
		[Inject] private ISoundManager _soundManager = null;
        [Inject] private IInputManager _inputManager = null;
        [Inject] private ISceneLoader _sceneLoader = null;
		[Inject] private IClientSettings _clientSettings = null;
		[Inject] private ISceneLoadingWaiter _sceneLoadingWaiter = null;
		/// <summary>
		/// The finish step needs both optional injections and throws when either is missing.
		/// </summary>
		[Inject(Optional = true)] private IPlayerStatsReader _playerStats = null;
		[Inject(Optional = true)] private CampaignCutsceneData _campaignCutsceneData;

        private float _buttonHeldCounter;

		/// <summary>
		/// Names the campaign level whose video plays. The definition and state are passed on to
		/// the next scene, IsIntro picks the intro video over the outro, and IsReplaying keeps the
		/// last map from leading to credits or the reward scene.
		/// </summary>
		public class CampaignCutsceneData
		{
			public readonly ICampaignDefinition CampaignDefinition;
            public readonly CampaignState CampaignState;
			public readonly string LevelIdentifier;
			public readonly bool IsIntro;
			public readonly bool IsReplaying;

            public CampaignCutsceneData(ICampaignDefinition definition, CampaignState state, bool isIntro, bool isReplaying, string levelIdentifier = "")
			{
				CampaignDefinition = definition;
                CampaignState = state;
                LevelIdentifier = levelIdentifier;
				IsIntro = isIntro;
				IsReplaying = isReplaying;
			}
		}

		void Start()
		{
            // The display stays transparent until HandleVideoPlayerEvent reports that the first
            // frame is ready.
            _canvasRenderer.SetAlpha(0);
            _videoPlayer.AudioVolume = _soundManager.GetMasterVolume();
            _videoPlayer.PlaybackRate = _clientSettings.Debug.FastForwardCutscenes ? 8 : 1;

			// Don't run our cutscenes when we're in the loading screen or else the back 
			// (skip cutscene) isn't going to work correctly when loading game scenes.
            _inputManager.RegisterAsButtonPoller(this, InputLevel.Cutscene);

            string videoToPlay = null;
			string videoSoundKey = null;

			if (_campaignCutsceneData != null)
			{
                // With no definition, nothing plays and the finish step does not run.
                if (_campaignCutsceneData.CampaignDefinition is null)
                    return;

                // get level definition
                ICampaignMapDefinition levelDefinition = _campaignCutsceneData.CampaignDefinition.Maps
                    .SingleOrDefault(cmd => cmd.Identifier == _campaignCutsceneData.LevelIdentifier);

                // If no map matches, or the chosen video name is empty, no video is selected and
                // the finish step runs at once.
                if (levelDefinition != null)
                {
                    if (_campaignCutsceneData.IsIntro && !string.IsNullOrEmpty(levelDefinition.IntroVideo))
                    {
                        videoSoundKey = levelDefinition.IntroVideo;
                        // An IntroVideo of "intro.mp4" plays "Cutscenes/intro.mp4" and posts the
                        // sound event "intro".
                        videoToPlay = "Cutscenes/" + levelDefinition.IntroVideo;
                    }
                    else if (!_campaignCutsceneData.IsIntro && !string.IsNullOrEmpty(levelDefinition.OutroVideo))
                    {
                        videoSoundKey = levelDefinition.OutroVideo;
                        videoToPlay = "Cutscenes/" + levelDefinition.OutroVideo;
                    }
                }
			}
			else
			{
				throw new System.NotImplementedException("Cutscene player doesn't know what to play!");
			}

			// continue playing if a video was found
			if (videoToPlay != null)
            {
                // Both the sound and the playback are deferred until scene loading is done.
                _sceneLoadingWaiter.Wait(() =>
                {
                    _soundManager.PostEvent(System.IO.Path.GetFileNameWithoutExtension(videoSoundKey));
                    _videoPlayer.Play(videoToPlay, HandleVideoPlayerEvent);
                });
            }
			else
			{
                HandleFinishedPlaying();
			}
        }

		void HandleVideoPlayerEvent(IVideoPlayer player, VideoEventType eventType, VideoError errorCode)
		{
			if (eventType == VideoEventType.FirstFrameReady)
			{
				_canvasRenderer.SetAlpha(1.0f);
			}
			else if (eventType == VideoEventType.FinishedPlaying)
			{
				HandleFinishedPlaying();
			}
		}

		void HandleFinishedPlaying()
		{
            // Unregistering first stops skip input from being polled once the video is over.
            _inputManager.Unregister(this);

			if (_campaignCutsceneData != null && _playerStats != null)
			{
                // Credits or the reward scene are only considered after the campaign's last map,
                // on a first play, and for campaigns that have credits.
                if (_campaignCutsceneData.LevelIdentifier == _campaignCutsceneData.CampaignDefinition.Maps.Last().Identifier &&
					  !_campaignCutsceneData.IsReplaying && _campaignCutsceneData.CampaignDefinition.HasCredits)
				{
					// have they already completed the final level of this faction?
					IPlayerStatsCampaigns campaigns = _playerStats.ReadonlyStats.CampaignsReadonly;

                    // if this is an override, show the credits
					if (!(_campaignCutsceneData.CampaignDefinition is InternalCampaignDefinition) ||
						_campaignCutsceneData.CampaignDefinition.Type != CampaignType.Overworld)
					{
						// A definition that is not an InternalCampaignDefinition, or whose type is
						// not Overworld, gets credits here without a progress check.
						PlayCampaignCredits();
						return;
					}

					// if they have, show the credits in a special cutscene
					switch (_campaignCutsceneData.CampaignDefinition.Faction)
					{
						// For the four original factions, credits need all four "fourth" maps to
						// be recorded in the player stats; otherwise the switch breaks and the
						// campaign map loads as usual.
						case FactionTypes.Arleon:
						case FactionTypes.Loth:
						case FactionTypes.Barya:
						case FactionTypes.Rana:
                            {
                                // check that they've completed the 4th campaign level of all the original factions
                                if (campaigns.TryGetCampaignMapStats("Arleon", "fourth", out _)
                                    && campaigns.TryGetCampaignMapStats("Loth", "fourth", out _)
                                    && campaigns.TryGetCampaignMapStats("Barya", "fourth", out _)
                                    && campaigns.TryGetCampaignMapStats("Rana", "fourth", out _))
                                {
                                    PlayCampaignCredits();
                                    return;
                                }
							}
							break;

						case FactionTypes.RanaCrab:
                            {
                                PlayCampaignCredits();
                                return;
							}

						default:
							// Loads the reward screen and goes no further.
							_sceneLoader.Load(MainMenuSceneType.Reward,
								new SceneLoaderOptions
								{
		                            UseLoadingScreen = false,
		                            RequireInputToContinue = false,
								},
								(container) =>
								{
									container.BindInstance(_campaignCutsceneData.CampaignDefinition);
									container.BindInstance(_campaignCutsceneData.CampaignState);
								});
							return;
					}
				}

				// Reached for any map before the last, for replays, for campaigns without credits,
				// and when the original factions' progress check fails.
				_sceneLoader.Load(MainMenuSceneType.Campaign,
					new SceneLoaderOptions
					{
						UseLoadingScreen = false,
						RequireInputToContinue = false,
					},
					(container) =>
					{
						container.BindInstance(_campaignCutsceneData.CampaignDefinition);
						container.BindInstance(_campaignCutsceneData.CampaignState);
					});
			}
			else
			{
                throw new System.NotImplementedException("Cutscene player doesn't know what to do after video finished");
			}
		}

		void PlayCampaignCredits()
		{
			// The credits scene receives only the campaign definition.
			_sceneLoader.Load(MainMenuSceneType.Credits, SceneLoaderOptions.NoLoadingScreen,
				new System.Action<DiContainer>((container) =>
				{
					container.BindInstance(_campaignCutsceneData.CampaignDefinition);
				}));
		}

		void Update()
		{
			// Check for potential cutscene skip input.
			bool buttonCurrentlyHeld = _inputManager.IsAnyInputHeld(this);

			_holdIndicator.SetActive(buttonCurrentlyHeld);

			if (buttonCurrentlyHeld == true)
			{
				_buttonHeldCounter += Time.deltaTime;
				// The ticker fills linearly: holding for 0.75 seconds gives 0.5 of the 1.5
				// seconds.
				_holdTicker.fillAmount = _buttonHeldCounter / SecondsButtonHeldToSkip;

				if (_buttonHeldCounter > SecondsButtonHeldToSkip)
				{
					_videoPlayer.Stop();
				}
			}
			else
			{
				// Letting go resets the count, so a skip needs one unbroken hold.
				_buttonHeldCounter = 0;
			}
		}
	}
}
