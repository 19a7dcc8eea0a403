/*
 * Runs the credits screen. Start creates one CreditsEntry per creditsOrder key, plus a closing
 * thank-you block, under ScrollArea, then fades them in and starts auto-scrolling. Update moves
 * ScrollArea upward each frame and adds mouse-wheel input. Once the area has risen past its own
 * height, Update starts RestartScroll, which fades out, resets the position and fades back in.
 * CreditsDraghandler calls the HandleOn* methods. Quit is reached from the back button or the
 * exit-menu input.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SongsOfConquest.Client;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Common;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;

public class CreditsInstaller : MonoBehaviour
{
    [SerializeField]
    private List<string> creditsOrder = new List<string>();

    [SerializeField]
    private Transform ScrollArea;
    
    [SerializeField]
    private CanvasGroup scrollAreaCG;

    [SerializeField]
    private UIBackButton backButton;

    [SerializeField]
    private float topScrollSpeed = 0;
    
    [SerializeField]
    private CreditsEntry creditEntryPrefab;
    
    [SerializeField]
    private CreditsEnd ThankYouForPlayingPrefab;

    [SerializeField]
    private float dragMulti;

    // Dependancy Injection
    [Inject]
    private ILocalizationHandler loc;
    [Inject]
    private ISceneLoader _sceneLoader;
    [Inject]
    private Fennelia.Sound.ISoundManager _soundManager;
    [Inject]
    private IInputManager _inputManager;
    [InjectOptional]
    private ICampaignDefinition _campaignDefinition;

    private bool isScrolling;
    private Vector3 originalPostion;
    private float height;
    private float scrollSpeed;

    private bool triggerRestart;
    private bool isDraggable;
    
    void Start()
    {
        _inputManager.AddInputCallback(InputActions.UI.ExitMenu, Quit);
        backButton.OnClicked += Quit;
        // The start position is the lower limit for drags and the base for the restart threshold,
        // so it must be captured before any movement.
        originalPostion = ScrollArea.localPosition;
        isScrolling = false;
        triggerRestart = false;
        isDraggable = false;
        // The area starts invisible; StartScrollingWithDelay fades it in.
        scrollAreaCG.alpha = 0;
        scrollSpeed = 0;
        SetupCredits();

        if(_campaignDefinition != null)
            _soundManager.PostEvent("Credits_PlayMusic_" + System.Enum.GetName(typeof(SongsOfConquest.FactionTypes), _campaignDefinition.Faction));
        else
            _soundManager.PostEvent("Credits_PlayMusic_Default");
    }

    private void SetupCredits()
    {
        // Instantiate all teams
        foreach (var item in creditsOrder)
        {
            var headderString = loc.GetText("Credits/Team/" + item + "/" + "Header");
            var peopleString = loc.GetText("Credits/Team/" + item + "/" + "People");
            // Entries become ScrollArea children in creditsOrder order, so the end block created
            // after the loop comes last.
            var entry = Instantiate(creditEntryPrefab, ScrollArea);
            entry.Setup(headderString, peopleString);
        }

        // Instantiate end screen
        var end = Instantiate(ThankYouForPlayingPrefab, ScrollArea);
        end.Setup(loc.GetText("Credits/ThankYouForPlaying"));

        StartCoroutine(StartScrollingWithDelay());
    }

    private IEnumerator StartScrollingWithDelay()
    {
        yield return new WaitForSeconds(1f);
        scrollAreaCG.DOFade(1, 2);
        yield return new WaitForSeconds(2.4f);
        isScrolling = true;
        // Height is read only here, so the restart threshold uses ScrollArea's size at this
        // moment.
        height = ScrollArea.GetComponent<RectTransform>().sizeDelta.y;
        // This is the only place isDraggable becomes true, so drags are ignored for about 3.4
        // seconds after setup.
        isDraggable = true;
    }

    /// <summary>
    /// Timeline: fade out over 2 s; at 3 s, stop and snap back; at 4 s, fade in over 1 s and zero
    /// the speed; at 6 s, resume and clear triggerRestart so the loop can happen again.
    /// </summary>
    private IEnumerator RestartScroll()
    {
        scrollAreaCG.DOFade(0, 2);
        yield return new WaitForSeconds(3f);
        isScrolling = false;
        ScrollArea.localPosition = originalPostion;
        yield return new WaitForSeconds(1f);
        scrollAreaCG.DOFade(1, 1);
        scrollSpeed = 0;
        yield return new WaitForSeconds(2f);
        isScrolling = true;
        triggerRestart = false;
    }

    void Update()
    {
        if(isScrolling)
        {
            // The speed eases toward topScrollSpeed. For example, with topScrollSpeed 100, speed 0
            // and deltaTime 0.02, the speed rises by 100 × 0.1 × 0.02 = 0.2 in that frame.
            scrollSpeed += (topScrollSpeed - scrollSpeed) * 0.1f * Time.deltaTime;
            // The 0.1 floor keeps the area moving even right after RestartScroll zeroes the speed.
            scrollSpeed = Mathf.Clamp(scrollSpeed, 0.1f, topScrollSpeed);

            var deltaMove = Time.deltaTime * scrollSpeed;
            // With no mouse present, the wheel input counts as 0.
            var dragDelta = Mouse.current?.scroll.ReadValue().y ?? 0;
            // Wheel input is clamped to -1..1 and scaled by the speed, not by deltaTime. For
            // example, with speed 50 and wheel input 120, the input clamps to 1 and deltaMove
            // becomes 50·dt − 50, pulling the area down.
            deltaMove -= scrollSpeed * Mathf.Clamp(dragDelta, -1f, 1f);
            ScrollArea.localPosition = new Vector3(ScrollArea.localPosition.x, ScrollArea.localPosition.y + deltaMove, ScrollArea.localPosition.z);
        }

        // triggerRestart stops the coroutine from being started again on every frame while the
        // area stays past the threshold.
        if(isScrolling && !triggerRestart && ScrollArea.localPosition.y > originalPostion.y + height)
        {
            triggerRestart = true;
            StartCoroutine(RestartScroll());
        }
    }

    public void HandleOnBeginDrag()
    {
        if(isDraggable)
        {
            // With isScrolling false, auto-movement and the restart check in Update both pause
            // until the drag ends.
            isScrolling = false;
        }
    }

    public void HandleOnEndDrag()
    {
        if(isDraggable)
        {
            isScrolling = true;
        }
    }

    public void HandleOnDrag(float yDelta)
    {
        if(isDraggable)
        {
            // The clamp caps movement at dragMulti per drag event. For example, with dragMulti 20
            // and a delta of 7, the area moves 20.
            var deltaMove = Mathf.Clamp(yDelta, -1f, 1f) * dragMulti;
            // A move is dropped if it would take the area below its start position; there is no
            // upper limit here.
            if(ScrollArea.localPosition.y + deltaMove > originalPostion.y)
            {
                ScrollArea.localPosition = new Vector3(ScrollArea.localPosition.x, ScrollArea.localPosition.y + deltaMove, ScrollArea.localPosition.z);
            }
        }
    }

    public void Quit()
    {
        backButton.OnClicked -= Quit;
        // Drops this object's input callbacks, including the exit-menu one added in Start.
        _inputManager.Unregister(this);
        _soundManager.PostEvent("Credits_StopMusic");
        // The main menu is loaded without a loading screen.
        _sceneLoader.Load(SceneType.MainMenu, new SceneLoaderOptions() { UseLoadingScreen = false });
    }
}
