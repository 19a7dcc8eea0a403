/*
 * Shows, in the current language, which platform account is signed in, and handles link and unlink
 * buttons for an optional Epic social account. Refresh rebuilds the text and decides whether the
 * Epic container is shown. It runs on Start, on language changes, on name updates of the primary
 * platform user, and on Epic sign-in, sign-out or name events. Button handlers are attached only
 * while the object is enabled. The other subscriptions last from Start to OnDestroy.
 */
using System;
using System.Threading;
using Bitwave.Platform;
using Bitwave.Platform.EOS.Social;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Main
{
	public class SocialManagerInformationUI : MonoBehaviour
	{
		[Inject] private readonly ISocialManager[] _socialManagers = default;
		[Inject] private readonly IPlatformUtility _platformUtility = default;
		[Inject] private readonly IPlatformManager _platformManager = default;
		[Inject] private readonly ILocalizationHandler _localizationHandler = default;

		[SerializeField] private UITextMesh _mainSocialPlatformText = default;
		
		[SerializeField] private UITransform _epicGamesStoreContainer = default;
		[SerializeField] private UITextMesh _epicGamesStoreText = default;
		[SerializeField] private UIButton _epicGamesStoreLinkButton = default;
		[SerializeField] private UIButton _epicGamesStoreUnlinkButton = default;

		private ISocialManager _epicSocialManager;
		private const bool _hideEpicLinkButton = true;

		private void Start()
		{
			_platformManager.OnUserEvent += OnPlatformUserEvent;
			_localizationHandler.OnLanguageChanged += Refresh;
			Refresh();
		}

		private void OnEnable()
		{
			_epicGamesStoreLinkButton.OnClicked += HandleEpicGamesStoreLinkButtonClicked;
			_epicGamesStoreUnlinkButton.OnClicked += HandleEpicGamesStoreUnlinkButtonClicked;
		}

		private void OnDisable()
		{
			_epicGamesStoreLinkButton.OnClicked -= HandleEpicGamesStoreLinkButtonClicked;
			_epicGamesStoreUnlinkButton.OnClicked -= HandleEpicGamesStoreUnlinkButtonClicked;
		}

		private void OnDestroy()
		{
			// Unsubscribing mirrors Start, and the Epic handler is removed only when a manager
			// exists.
			if (_platformManager != null)
			{
				_platformManager.OnUserEvent -= OnPlatformUserEvent;
			}

			if (_epicSocialManager != null)
			{
				_epicSocialManager.OnUserEvent -= OnEpicSocialManagerEvent;
			}

			if (_localizationHandler != null)
			{
				_localizationHandler.OnLanguageChanged -= Refresh;
			}
		}

		private void OnPlatformUserEvent(LocalUserID id, UserEventType eventType)
		{
			// Events for any local user other than the primary one are ignored, and among the rest
			// only name updates trigger a redraw.
			if (id != _platformManager.PrimaryUser.LocalID)
			{
				return;
			}

			if (eventType == UserEventType.UpdatedName)
			{
				Refresh();
			}
		}
		
		private void OnEpicSocialManagerEvent(ISocialManager socialManager, SocialUserEventType userEventType)
		{
			if (userEventType is SocialUserEventType.LoggedIn or SocialUserEventType.LoggedOut or SocialUserEventType.UpdatedName)
			{
				Refresh();
			}
		}
		
		private void Refresh()
		{
			_mainSocialPlatformText.Active = true;
			var platformName = _localizationHandler.GetText($"Common/SocialPlatform/{_platformManager.PlatformName}");
			// The localized platform name and the primary user's name fill the platformName and
			// Name placeholders of the LoggedInto text.
			_mainSocialPlatformText.Text = _localizationHandler.GetText("Common/SocialPlatform/LoggedInto", new { platformName, _platformManager.PrimaryUser.Name });

			// Show epic games store widget if available.
			_epicGamesStoreContainer.Active = _epicSocialManager != null && !_hideEpicLinkButton;
		}

		private void HandleEpicGamesStoreLinkButtonClicked()
		{
			// Does nothing without an Epic manager, or once that manager already has a signed-in
			// user. The sign-in then runs fire-and-forget through Forget.
			if (_epicSocialManager == null || _epicSocialManager.SignedInUser != null)
			{
				return;
			}

			SignInToEpicGamesStore().Forget();
		}

		private async UniTask SignInToEpicGamesStore(CancellationToken cancellationToken = default)
		{
			try
			{
				await _epicSocialManager.SignInPrimary(true, cancellationToken);
			}
			catch (PlatformErrorException e)
			{
				// AlreadyLinked and Cancelled outcomes end quietly. Any other platform error is
				// rethrown, and because the task is forgotten it goes to UniTask's
				// unobserved-exception handling rather than to the click handler.
				if (e.Error.Is(SocialErrorCode.AlreadyLinked) || e.Error.Is(SocialErrorCode.Cancelled))
				{
					return;
				}

				throw;
			}
		}

		private void HandleEpicGamesStoreUnlinkButtonClicked()
		{
			if (_epicSocialManager?.SignedInUser == null)
			{
				return;
			}
			
			_epicSocialManager.SignOut();
		}
		
	}
}
