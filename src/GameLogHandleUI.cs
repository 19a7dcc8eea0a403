/*
 * Raises the log window's opacity while the pointer hovers over it, or for one second after
 * gamepad scroll input, and lowers it otherwise. Hover comes from HandleMouseEnter and
 * HandleMouseExit. Scroll comes from an input callback registered once the input manager exists.
 * RefreshShowing combines both sources and acts only when the combined state changes: it fades the
 * canvas group and raises OnMouseEnter or OnMouseExit.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;

public class GameLogHandleUI : MonoBehaviour
{
    private const float GAMEPAD_SHOW_DURATION = 1.0f;

    [SerializeField] private CanvasGroup _logWindow;

    [SerializeField] private float _highlightAlpha;

    [SerializeField] private float _normalAlpha;

    public System.Action OnMouseEnter { get; set; }
    public System.Action OnMouseExit { get; set; }

    private bool _showing;

    private bool _hovering;
    private float _scrollTimer;
    private Coroutine _scrollRoutine;

    private CancellationTokenSource _ctsOnDisable;

    private void OnEnable()
    {
        _ctsOnDisable = new CancellationTokenSource();
        // Registration waits one frame at a time until the input manager exists; disabling cancels
        // that wait.
        RegisterCallbackDeferred().Forget();
    }

    private void OnDisable()
    {
        _ctsOnDisable?.Cancel();
        _ctsOnDisable = null;
        InputManagerStaticAccessUnsafe.Current?.Unregister(this);
    }

    private async UniTaskVoid RegisterCallbackDeferred()
    {
        while (InputManagerStaticAccessUnsafe.Current == null)
        {
            await UniTask.Yield(_ctsOnDisable.Token);
        }

        InputManagerStaticAccessUnsafe.Current?.AddInputCallback(InputLevel.Menu,
            new StickCallback(InputActions.UI.Scroll,
                HandleScroll
            )
        );
    }

    private void HandleScroll(Vector2 scroll)
    {
        if (scroll == Vector2.zero)
        {
            return;
        }

        // Each nonzero scroll restarts the one-second window. Only the first one starts the
        // countdown coroutine, which keeps the window shown until input stops.
        _scrollTimer = GAMEPAD_SHOW_DURATION;
        if (_scrollRoutine == null)
        {
            _scrollRoutine = StartCoroutine(ScrollFadeOut());
            RefreshShowing();
        }
    }

    public void HandleMouseEnter()
    {
        _hovering = true;
        RefreshShowing();
    }

    public void HandleMouseExit()
    {
        _hovering = false;
        RefreshShowing();
    }

    private void RefreshShowing()
    {
        // Scrolling counts as showing for as long as the countdown coroutine exists.
        var shouldShow = _hovering || _scrollRoutine != null;
        if (_showing != shouldShow)
        {
            _showing = shouldShow;
            if (shouldShow)
            {
                // Kills any running fade first, so the new fade does not compete with it.
                _logWindow.DOKill();
                _logWindow.DOFade(_highlightAlpha, 0.2f);
                OnMouseEnter.SafeInvoke();
            }
            else
            {
                _logWindow.DOKill();
                _logWindow.DOFade(_normalAlpha, 0.2f);
                OnMouseExit.SafeInvoke();
            }
        }
    }

    private System.Collections.IEnumerator ScrollFadeOut()
    {
        while (_scrollTimer > 0)
        {
            yield return null;
            _scrollTimer -= Time.deltaTime;
        }

        // Clears the handle before refreshing, so the scroll no longer counts toward showing.
        _scrollRoutine = null;
        RefreshShowing();
    }
}
