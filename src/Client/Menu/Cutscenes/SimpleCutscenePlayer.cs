/*
 * Plays a short scripted cutscene of images and text, then moves on to the campaign scene. The
 * installer binds the scene's UI settings and the player, and falls back to its serialized
 * cutscene when the container has none. On initialization the player queues the entries, registers
 * for input at cutscene level, and runs a coroutine. Each pass of that coroutine counts down a
 * delay, applies at most one entry once the delay runs out, and checks hold-to-skip. Finishing the
 * queue or holding input for 1.5 seconds ends playback once and loads the campaign scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Zenject;
using Fennelia.SongsOfConquest.SetupLayer.Runtime;
using Fennelia.Utilities;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu.Cutscenes
{
	public class SimpleCutscenePlayer : MonoInstaller< SimpleCutscenePlayer >
	{
		[SerializeField]
		private SimpleCutscenePlayerBehavior.Settings _settings = default;
		[SerializeField]
		private SimpleCutscene _test = default;

		public override void InstallBindings()
		{
			Container.BindInstance( _settings ).AsSingle().WhenInjectedInto< SimpleCutscenePlayerBehavior >();
			// `NonLazy` makes the container create the player, and so call `Initialize`, without
			// anything requesting it.
			Container.BindInterfacesTo< SimpleCutscenePlayerBehavior >().AsSingle().NonLazy();

			// A cutscene already provided by the container takes priority over the serialized
			// `_test` one.
			if( !Container.HasBinding< SimpleCutscene >() )
			{
				Container.BindInstance( _test ).AsSingle().WhenInjectedInto< SimpleCutscenePlayerBehavior >();
			}
		}
	}

	public class SimpleCutscenePlayerBehavior : IInitializable
	{
		private readonly Settings _settings;
		private readonly IAsyncTaskProcessor _taskProcessor;
		private readonly ILocalizationHandler _localization;
		private readonly IInputManager _inputManager;
		private readonly ISceneLoader _sceneLoader;
		private readonly SimpleCutscene _cutscene;
		private bool _isPlaying;
		/// <summary>
		/// Seconds left before the next entry is applied; it can go below zero, and that overshoot
		/// is carried into the next delay.
		/// </summary>
		private float _delay;
		private float _skipTimer;
		private Queue< SimpleCutsceneEntry > _queue;
		/// <summary>
		/// Bumped whenever text is shown or hidden, so any typing coroutine started earlier sees a
		/// newer number and stops.
		/// </summary>
		private int _typeVersion;

		public SimpleCutscenePlayerBehavior( Settings settings, IAsyncTaskProcessor taskProcessor, ILocalizationHandler localization,
		IInputManager inputManager, ISceneLoader sceneLoader, SimpleCutscene cutscene )
		{
			_settings = settings;
			_taskProcessor = taskProcessor;
			_localization = localization;
			_inputManager = inputManager;
			_sceneLoader = sceneLoader;
			_cutscene = cutscene;

			// The UI starts hidden so nothing shows before the first entry is applied.
			HideImage();
			HideText();
			_settings.skipIndicator.Active = false;
		}

		public void Initialize()
		{
			Play( _cutscene.entries );
		}

		private void Play( IEnumerable< SimpleCutsceneEntry > entries )
		{
			// With null or no entries, nothing registers for input and no scene is loaded.
			if( entries == null )
			{
				return;
			}

			_queue = new(entries);

			if( _queue.Count == 0 )
			{
				_queue = null;
				return;
			}

			_isPlaying = true;
			_ = _inputManager.RegisterAsButtonPoller( this, InputLevel.Cutscene );
			_taskProcessor.Process( Tick() );
		}

		private System.Collections.IEnumerator Tick()
		{
			while( _isPlaying && _queue.Count > 0 )
			{
				_delay -= Time.deltaTime;

				if( _delay <= 0f )
				{
					// Only one entry is applied per pass, so entries with no delay still take one
					// frame each.
					ProcessEntry( _queue.Dequeue() );
				}

				CheckSkip();

				yield return new WaitForEndOfFrame();
			}

			// The loop ends as soon as the last entry is dequeued, so that entry's own delay is
			// not waited out.
			End();
		}

		private void ProcessEntry( SimpleCutsceneEntry entry )
		{
			if( entry.delay > 0f )
			{
				// Added rather than assigned, e.g. a delay at -0.01 plus an entry delay of 2 gives
				// 1.99.
				AddDelay( entry.delay );
			}

			if( !string.IsNullOrEmpty( entry.showImage ) )
			{
				ShowImage( entry.showImage );
			}

			if( entry.hideImage )
			{
				HideImage();
			}

			if( !string.IsNullOrEmpty( entry.showText ) )
			{
				ShowText( entry.showText, animated: false );
			}

			if( !string.IsNullOrEmpty( entry.showAnimatedText ) )
			{
				ShowText( entry.showAnimatedText, animated: true );
			}

			if( entry.hideText )
			{
				HideText();
			}

			if( !string.IsNullOrEmpty( entry.playAudio ) )
			{
				PlayAudio( entry.playAudio );
			}

			if( !string.IsNullOrEmpty( entry.stopAudio ) )
			{
				StopAudio( entry.stopAudio );
			}

			if( entry.stopAllAudio )
			{
				StopAllAudio();
			}
		}

		private void AddDelay( float seconds )
		{
			_delay += seconds;
		}

		private void ShowImage( string image )
		{
			_settings.image.Active = true;
		}

		private void HideImage()
		{
			_settings.image.Active = false;
			_settings.image.Sprite = null;
		}

		private void ShowText( string text, bool animated )
		{
			// The raw string is used as both the localization key and the fallback text.
			string textToUse = _localization.TryGetText( text, text );

			_settings.textContainer.Active = true;
			// Invalidates any typing still running, so two animations never write to the same
			// text.
			_typeVersion++;

			if( animated )
			{
				_taskProcessor.Process( TypeTextWhileCurrent( TypeText( _settings.text, textToUse ), _typeVersion ) );
			}
			else
			{
				_settings.text.text = textToUse;
				// Resets the visible count that a cut-off typing animation may have left lower.
				_settings.text.maxVisibleCharacters = textToUse.Length;
			}
		}

		private IEnumerator TypeTextWhileCurrent( IEnumerator typing, int version )
		{
			// Checking the version before `MoveNext` stops the typing as soon as newer text is
			// shown or hidden; e.g. typing started at version 3 ends once `HideText` makes it 4.
			while( version == _typeVersion && typing.MoveNext() )
			{
				yield return typing.Current;
			}
		}

		private IEnumerator TypeText( UITextMesh textMesh, string text )
		{
			textMesh.Text = text;
			textMesh.maxVisibleCharacters = 0;

			const int Speed = 43; // letters per second
			float visibleLettersFloat = 0f;

			while( visibleLettersFloat < text.Length )
			{
				// At 60 frames per second this adds about 0.72 letters per frame, so a new letter
				// appears every one or two frames.
				visibleLettersFloat += Time.deltaTime * Speed;
				textMesh.maxVisibleCharacters = Mathf.FloorToInt( visibleLettersFloat );

				yield return new WaitForEndOfFrame();
			}

			// Shows the full text after the loop, whatever flooring left.
			textMesh.maxVisibleCharacters = text.Length;
		}

		private void HideText()
		{
			_typeVersion++;
			_settings.textContainer.Active = false;
			_settings.text.text = string.Empty;
		}

		private void PlayAudio( string audio )
		{
			Debug.Log( "TODO: Play audio: " + audio );
		}

		private void StopAudio( string audio )
		{
			Debug.Log( "TODO: Stop audio: " + audio );
		}

		private void StopAllAudio()
		{
			Debug.Log( "TODO: Stop all audio" );
		}

		private void CheckSkip()
		{
			if( _inputManager.IsAnyInputHeld( this ) )
			{
				_skipTimer += Time.deltaTime;

				_settings.skipIndicator.Active = true;
				// Fill runs from 0 to 1 over the 1.5-second hold, e.g. 0.75 seconds held gives
				// 0.5.
				_settings.skipIndicator.FillAmount = _skipTimer / 1.5f;

				if( _skipTimer > 1.5f )
				{
					End();
				}
			}
			else
			{
				// Releasing input resets the hold, so a skip needs one unbroken 1.5-second hold.
				_skipTimer = 0f;
				_settings.skipIndicator.Active = false;
			}
		}

		private void End()
		{
			// Both `CheckSkip` and the end of `Tick` call this, and the guard keeps unregistering
			// and loading the scene to a single time.
			if( !_isPlaying )
			{
				return;
			}

			_isPlaying = false;
			_inputManager.Unregister( this );
			GotoCampaignScene();
		}

		private void GotoCampaignScene()
		{
			// Loads without a loading screen and without waiting for input.
			_ = _sceneLoader.Load( MainMenuSceneType.Campaign,
					new SceneLoaderOptions()
					{
						UseLoadingScreen = false,
						RequireInputToContinue = false
					}, container =>
					{
						Debug.Log( "TODO: Fix so that we end up on the correct campaign map" );
					} );
		}

		[System.Serializable]
		public struct Settings
		{
			public UIImage image;
			public UITransform textContainer;
			public UITextMesh text;
			public UIImage skipIndicator;
		}
	}
}
