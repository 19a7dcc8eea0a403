/*
 * Shows a yes/no quit confirmation and reports the choice through an Async<AsyncResponse> whose
 * success flag is true only for confirm. Show fills the localized texts, registers input
 * callbacks, pushes the selection layer and plays the entry animation. The confirm, cancel and
 * Steam buttons, and the input callbacks, all end in CompleteAsync, which pops the layer,
 * unregisters input and completes the pending Async one frame later. Only one request is pending
 * at a time, held in _async, and a second Show cancels the first. Initialize must run before use,
 * since it wires the buttons and hides the popup.
 */
using System;
using Calviren.Platform;
using Calviren.Platform.Steam;
using DG.Tweening;
using Fennelia.Utilities;
using Newtonsoft.Json;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Popup
{
    public class QuitToDesktopPopup : IQuitToDesktopPopup, IMenu, IPoolable, IInitializable, IDisposable
    {
        private Settings _settings;
        private ILocalizationHandler _localizationHandler;
        private IUISelectionLayerStack _selectionLayerStack;
        private IAsyncTaskProcessor _asyncTaskProcessor;
        private IInputManager _inputManager;
        private readonly IPlatformManager _platformManager;
        /// <summary>
        /// The Async of the request still on screen, or null when none is pending; CompleteAsync
        /// clears it before completing it.
        /// </summary>
        private Async<AsyncResponse> _async;


        public bool Active { 
            get => _settings.ContainerTransform.Active; 
            // Setting false hides both the container and the blocker behind it, and also drops the
            // selection layer and this popup's input callbacks, so a hidden popup keeps no input
            // registered.
            set
            {
                _settings.ContainerTransform.Active = value;
                _settings.UIBlockerTransform.Active = value;

                if ( !value )
                {
                    if ( _selectionLayerStack.IsLayerOnStack( _settings.SelectionLayer ) )
                    {
                        _selectionLayerStack.Pop( _settings.SelectionLayer );
                    }
                    _inputManager.Unregister( this );
                }
            }
        }
        public bool ShowOnStart => false;

        [Inject]
        public QuitToDesktopPopup(Settings settings,
                                     ILocalizationHandler localizationHandler,
                                     IUISelectionLayerStack selectionLayerStack,
                                     IAsyncTaskProcessor asyncTaskProcessor,
                                     IInputManager inputManager,
                                     IPlatformManager platformManager)
        {
            _settings = settings;
            _localizationHandler = localizationHandler;
            _selectionLayerStack = selectionLayerStack;
            _asyncTaskProcessor = asyncTaskProcessor;
            _inputManager = inputManager;
            _platformManager = platformManager;
        }

        public void Initialize()
        {
            _settings.ConfirmButton.OnClicked += HandleConfirmClicked;
            _settings.CancelButton.OnClicked += HandleCancelClicked;
            _settings.OpenSteamPageButton.OnClicked += HandleSteamButtonClicked;
            // Hiding here also clears any leftover layer or input registration.
            Active = false;
        }


        public void Dispose()
        {
            _settings.ConfirmButton.OnClicked -= HandleConfirmClicked;
            _settings.CancelButton.OnClicked -= HandleCancelClicked;
            _settings.OpenSteamPageButton.OnClicked -= HandleSteamButtonClicked;
        }


        public void OnOpened()
        {

        }

        public void OnClosed()
        {

        }

        public Async<AsyncResponse> Show()
        {
            // A request is still open, so it is answered with false. Once that completes, Show
            // runs again and its eventual result is forwarded to the Async returned to this
            // caller.
            if ( !( _async is null ) && !_async.IsCompleted )
            {
                Async<AsyncResponse> queuedAsync = new Async<AsyncResponse>();
                CompleteAsync( false ).Wait( () =>
                {
                    Show().Wait( queuedResponse => { queuedAsync.Complete( queuedResponse ); } );
                } );
                return queuedAsync;
            }
            // Removes the layer if it is still present, so the push below does not stack it twice.
            if ( _selectionLayerStack.IsLayerOnStack( _settings.SelectionLayer ) )
            {
                _selectionLayerStack.Pop( _settings.SelectionLayer );
            }
            // Moving to last sibling draws the popup above its siblings.
            _settings.MainTransform.MakeLastSibling();

            Async<AsyncResponse> async = new Async<AsyncResponse>();
            _async = async;
            _settings.FollowTitle.Text = _localizationHandler.GetText( "Common/QuitToDesktopPopup/FollowHeader" );
            _settings.Title.Text = _localizationHandler.GetText( "Common/QuitToDesktopPopup/Title" );
            _settings.Description.Text = _localizationHandler.GetText( "Common/QuitToDesktopPopup/Description" );
            _settings.ConfirmButton.TextMesh.Text = _localizationHandler.GetText( "Common/Yes" );
            _settings.CancelButton.TextMesh.Text = _localizationHandler.GetText( "Common/No" );
            SetupFollowSteamButton();

            // In SpecialCase mode only Cancel is bound, and it declines. In other modes ExitMenu
            // declines and Confirm accepts.
            if ( _inputManager.CurrentInputMode == InputMode.SpecialCase )
            {
                _inputManager.AddInputCallback( InputLevel.QueuedPopup, InputActions.UI.Cancel, HandleCancelClicked );
            }
            else
            {
                _inputManager.AddInputCallback( InputLevel.QueuedPopup, InputActions.UI.ExitMenu, HandleCancelClicked );
                _inputManager.AddInputCallback( InputLevel.QueuedPopup, InputActions.UI.Confirm, HandleConfirmClicked );
            }

            _selectionLayerStack.Push( _settings.SelectionLayer );

            AnimateIn();
            return async;
        }

        private void AnimateIn()
        {
            // Starts transparent and shifted down by a tenth of the screen height, e.g. 108 units
            // at 1080 pixels, then fades in and slides to anchored Y 0 over 0.2 seconds.
            _settings.CanvasGroup.alpha = 0;
            _settings.CanvasGroup.DOFade( 1, 0.2f );
            _settings.ContainerTransform.AnchoredPosition += Vector2.down * ( Screen.height * 0.1f );
            _settings.ContainerTransform.GetComponent<RectTransform>().DOAnchorPosY( 0, 0.2f ).SetEase( Ease.OutCubic );
        }

        private void HandleCancelClicked()
        {
            CompleteAsync( false );
        }


        private void HandleConfirmClicked()
        {
            CompleteAsync( true );
        }

        private void HandleSteamButtonClicked()
        {
            // The overlay page opens only when the platform manager is an initialized
            // SteamManager. The popup then closes with false either way, so following the page
            // never counts as quitting.
            SteamManager steamManager = _platformManager as SteamManager;
            if ( steamManager is not null && steamManager.Initialized )
            {
                steamManager.ActivateGameOverlayToWebPage( "https://store.steampowered.com/developer/ExampleStudio" );
            }
            CompleteAsync( false );
        }

        /// <summary>
        /// The follow section is shown only on an initialized Steam platform; otherwise it stays
        /// hidden and its button text is not set.
        /// </summary>
        private void SetupFollowSteamButton()
        {
            bool isSteamSystem = false;
            SteamManager steamManager = _platformManager as SteamManager;
            if ( steamManager is not null && steamManager.Initialized )
            {
                _settings.OpenSteamPageButton.Text = _localizationHandler.GetText( "Common/QuitToDesktopPopup/FollowOnSteamButton" );
                isSteamSystem = true;
            }

            _settings.SteamFollowContainer.SetActive( isSteamSystem );
        }


        /// <summary>
        /// Returns an Async that completes after the request's result is delivered, or at once when
        /// nothing is pending, so callers can chain on it as Show does when queuing. The field is
        /// copied to a local and nulled before completion. A second call, such as a double click,
        /// therefore finds nothing pending and completes immediately without popping the layer
        /// again.
        /// </summary>
        private Async CompleteAsync(bool result)
        {
            Async asyncToReturn = new Async();
            if ( !( _async is null ) )
            {
                _selectionLayerStack.Pop( _settings.SelectionLayer );
                _inputManager.Unregister( this );
                Async<AsyncResponse> async = _async;
                _async = null;
                _asyncTaskProcessor.WaitForNextFrame().Wait( () =>
                {
                    async.Complete( new AsyncResponse( result, string.Empty ) );
                    asyncToReturn.Complete();
                } ); // This delay is in place because the popup and the action that prompted it are likely on the same input layer which means it will auto-queue.  Waiting for next frame allows this queueing process to complete before allowing new inputs to be handled for this layer again
            }
            else
            {
                asyncToReturn.Complete();
            }
            return asyncToReturn;
        }

        /// <summary>
        /// UI references the popup reads and drives; every field is dereferenced by the code above,
        /// so each must be assigned.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UITransform MainTransform;
            public UITransform ContainerTransform;
            public UITransform UIBlockerTransform;
            public CanvasGroup CanvasGroup;
            public UITextMesh FollowTitle;
            public UITextMesh Title;
            public UITextMesh Description;
            public UIButton ConfirmButton;
            public UIButton CancelButton;
            public UISelectionLayer SelectionLayer;
            public UIButton OpenSteamPageButton;
            public GameObject SteamFollowContainer;
        }
    }
}
