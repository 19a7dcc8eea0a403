/*
 * Switches a commander sheet's modifier panel between three tabs: troop, temporary and gear. Each
 * tab handler fades every container and icon out through HideAll, then fades its own back in,
 * makes it clickable, slides the indicator under its button, and sets the title and empty-list
 * text from localization keys. _currentTabState records the shown tab, so UpdateTabNavigation and
 * CycleActiveTab can re-run the matching handler. Awake and Start both show the troop tab; Start
 * also subscribes the buttons, which Dispose unsubscribes.
 */
using CommanderUtils;
using DG.Tweening;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CommanderSheetModifierTabNavigation : MonoBehaviour
{
    enum TabState
    {
        Troop,
        Temporary,
        Gear,
    }

    [SerializeField] private UIButton _tabButtonTroopMods;
    [SerializeField] private UIButton _tabButtonTempMods;
    [SerializeField] private UIButton _tabButtonGearMods;

    [SerializeField] private Image _tabIconTroopMods;
    [SerializeField] private Image _tabIconTempMods;
    [SerializeField] private Image _tabIconGearMods;

    /// <summary>
    /// These canvas groups are faded and toggled for raycasts, while the matching Content objects
    /// below are only counted for children.
    /// </summary>
    public CanvasGroup _troopModiferContainer;
    public CanvasGroup _tempModiferContainer;
    public CanvasGroup _gearModiferContainer;

    [SerializeField] GameObject _troopModiferContent;
    [SerializeField] GameObject _tempModiferContent;
    [SerializeField] GameObject _gearModiferContent;

    [SerializeField] private Transform _activeTabIndicator;

    [SerializeField] private UITextMesh _modifierTitle;

    [SerializeField] private UITextMesh _noActiveModifiersText;
    [Inject] private ILocalizationHandler _localizationHandler;

    private TabState _currentTabState = TabState.Troop;

    /// <summary>
    /// A one-shot value set by UpdateTabNavigation and cleared by every handler after use, so
    /// clicks and cycling always see false.
    /// </summary>
    private bool _containerIsEmpty = false;

    public void Start()
    {
        _tabButtonTroopMods.OnClicked += HandleTroopsModsClicked;
        _tabButtonTempMods.OnClicked += HandleTempModsClicked;
        _tabButtonGearMods.OnClicked += HandleGearModsClicked;
        HandleTroopsModsClicked();
    }

    private void Awake()
    {
        HandleTroopsModsClicked();
    }

    public void Dispose()
    {
        _tabButtonTroopMods.OnClicked -= HandleTroopsModsClicked;
        _tabButtonTempMods.OnClicked -= HandleTempModsClicked;
        _tabButtonGearMods.OnClicked -= HandleGearModsClicked;
    }

    /// <summary>
    /// DOKill stops any fade already running, so an earlier 0.4s fade-in cannot fight this 0.1s
    /// fade-out; turning raycasts off keeps hidden tabs from catching clicks.
    /// </summary>
    void HideAll()
    {
        _troopModiferContainer.DOKill();
        _tempModiferContainer.DOKill();
        _gearModiferContainer.DOKill();
        _troopModiferContainer.DOFade(0f, .1f);
        _tempModiferContainer.DOFade(0f, .1f);
        _gearModiferContainer.DOFade(0f, .1f);


        _tabIconTroopMods.DOKill();
        _tabIconTempMods.DOKill();
        _tabIconGearMods.DOKill();

        _tabIconTroopMods.DOFade(0f, .1f);
        _tabIconTempMods.DOFade(0f, .1f);
        _tabIconGearMods.DOFade(0f, .1f);


        _troopModiferContainer.blocksRaycasts = false;
        _tempModiferContainer.blocksRaycasts = false;
        _gearModiferContainer.blocksRaycasts = false;
    }

    void SetActiveTab(Image img)
    {
        img.DOFade(1f, .4f);
    }

    /// <summary>
    /// Re-runs the current tab's handler to refresh its text and visuals; the argument lives only
    /// for that one handler call.
    /// </summary>
    public void UpdateTabNavigation(bool containerIsEmpty = false)
    {
        _containerIsEmpty = containerIsEmpty;
        switch (_currentTabState)
        {
            case TabState.Troop:
                HandleTroopsModsClicked();
                break;

            case TabState.Temporary:
                HandleTempModsClicked();
                break;

            case TabState.Gear:
                HandleGearModsClicked();
                break;

            default:
                break;
        }
    }

    public void CycleActiveTab(int direction)
    {
        // Wraps the tab index: "direction % 3" stays within -2..2 and adding 3 keeps the sum
        // non-negative. For example, Troop (0) with -1 gives (0 - 1 + 3) % 3 = 2, Gear, and Gear
        // with +1 gives Troop.
        _currentTabState = (TabState)(((int)_currentTabState + direction % 3 + 3) % 3);
        UpdateTabNavigation();
    }

    void HandleActiveTabIndicator(float xpos)
    {
        // Killing the previous move makes rapid tab switches restart from the indicator's current
        // position.
        _activeTabIndicator.DOKill();
        _activeTabIndicator.DOLocalMoveX(xpos, .2f).SetEase(Ease.InOutExpo);
    }

    /// <summary>
    /// A true flag clears the text and false shows the localized message; callers pass true when
    /// their content has children and the one-shot flag is off.
    /// </summary>
    private void SetNoModsText(string locKey, bool isEmpty)
    {
        if (isEmpty)
        {
            _noActiveModifiersText.Text = "";
        }
        else
        {
            _noActiveModifiersText.Text = _localizationHandler.GetText(locKey);
        }
    }

    void HandleTroopsModsClicked()
    {
        HideAll();
        _currentTabState = TabState.Troop;
        _troopModiferContainer.blocksRaycasts = true;

        // For example, 3 children with the flag off gives true, which clears the text; 0 children,
        // or the flag on, gives false, which shows the "no troop modifiers" message.
        bool isEmpty = !_containerIsEmpty && _troopModiferContent.transform.childCount > 0;
        SetNoModsText("Commanders/Details/Modifiers/NoTroopModifiers", isEmpty);

        // This cancels the fade-out HideAll just started on this container, so only the 0.4s
        // fade-in drives its alpha.
        _troopModiferContainer.DOKill();
        _troopModiferContainer.DOFade(1f, .4f);
        HandleActiveTabIndicator(_tabButtonTroopMods.gameObject.transform.localPosition.x);
        SetActiveTab(_tabIconTroopMods);
        _containerIsEmpty = false;
        _modifierTitle.Text = _localizationHandler.GetText("Commanders/Details/Modifiers/TroopModTitle");
    }

    void HandleTempModsClicked()
    {
        HideAll();
        _currentTabState = TabState.Temporary;
        _tempModiferContainer.blocksRaycasts = true;

        // The same rule as the troop tab, applied to the temporary content's child count.
        bool isEmpty = !_containerIsEmpty && _tempModiferContent.transform.childCount > 0;
        SetNoModsText("Commanders/Details/Modifiers/NoTemporaryModifiers", isEmpty);

        _tempModiferContainer.DOKill();
        _tempModiferContainer.DOFade(1f, .4f);
        HandleActiveTabIndicator(_tabButtonTempMods.gameObject.transform.localPosition.x);
        SetActiveTab(_tabIconTempMods);
        _containerIsEmpty = false;
        _modifierTitle.Text = _localizationHandler.GetText("Commanders/Details/Modifiers/TemporaryModTitle");
    }

    void HandleGearModsClicked()
    {
        HideAll();
        _currentTabState = TabState.Gear;
        _gearModiferContainer.blocksRaycasts = true;

        // The same rule as the troop tab, applied to the gear content's child count.
        bool isEmpty = !_containerIsEmpty && _gearModiferContent.transform.childCount > 0;
        SetNoModsText("Commanders/Details/Modifiers/NoGearModifiers", isEmpty);

        _gearModiferContainer.DOKill();
        _gearModiferContainer.DOFade(1f, .4f);
        HandleActiveTabIndicator(_tabButtonGearMods.gameObject.transform.localPosition.x);
        SetActiveTab(_tabIconGearMods);
        _containerIsEmpty = false;
        _modifierTitle.Text = _localizationHandler.GetText("Commanders/Details/Modifiers/GearModTitle");
    }
}
