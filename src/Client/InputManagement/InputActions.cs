/*
 * Gives input actions typed names and defines small data structs for the rebinding screen.
 * ActionReference wraps one identifier string and compares, hashes and prints by it, so references
 * made from the same string are interchangeable. InputActions holds one static reference per
 * action. Each nested class's name matches the part of the identifier before the slash, which
 * Category returns.
 */
namespace SongsOfConquest.Client.InputManagement
{
    // Names one input action as "Map/Action"; the map is the action's hotkey category.
    public readonly struct ActionReference : System.IEquatable<ActionReference>
    {
        /// <summary>
        /// No check is made here; a null identifier, as in default(ActionReference), is allowed.
        /// </summary>
        public ActionReference(string identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// The struct is readonly and the property get-only, so a reference never changes after
        /// construction.
        /// </summary>
        public string Identifier { get; }

        public string Category
        {
            get
            {
                // Only the first slash counts. "UI/Cancel" gives "UI", "A/B/C" gives "A", and an
                // identifier that is null or has no slash gives an empty string.
                int slash = Identifier?.IndexOf('/') ?? -1;
                return slash < 0 ? string.Empty : Identifier.Substring(0, slash);
            }
        }

        public bool Equals(ActionReference other)
        {
            // Plain string equality, which is case-sensitive; two null identifiers are equal.
            return Identifier == other.Identifier;
        }

        public override bool Equals(object obj)
        {
            return obj is ActionReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            // A null identifier hashes to 0, which stays consistent with Equals treating two nulls
            // as equal.
            return Identifier?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Both operators forward to Equals, so they compare identifiers and never box.
        /// </summary>
        public static bool operator ==(ActionReference left, ActionReference right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ActionReference left, ActionReference right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // Returns the raw identifier, which is null for a default reference.
            return Identifier;
        }
    }

    // Every action the client listens to, grouped by action map.
    public static class InputActions
    {
        /// <summary>
        /// These identifiers all start with "UI/", so their Category is "UI".
        /// </summary>
        public static class UI
        {
            /// <summary>
            /// Static readonly, so each reference is created once when the type is first used,
            /// though equality does not depend on that.
            /// </summary>
            public static readonly ActionReference Cancel = new ActionReference("UI/Cancel");
            public static readonly ActionReference Confirm = new ActionReference("UI/Confirm");
            public static readonly ActionReference ExitMenu = new ActionReference("UI/ExitMenu");
            public static readonly ActionReference Navigate = new ActionReference("UI/Navigate");
            public static readonly ActionReference Scroll = new ActionReference("UI/Scroll");
            public static readonly ActionReference SwitchTab = new ActionReference("UI/SwitchTab");
        }

        /// <summary>
        /// The Category of these is "Common".
        /// </summary>
        public static class Common
        {
            public static readonly ActionReference EndTurn = new ActionReference("Common/EndTurn");
            public static readonly ActionReference ToggleHUD = new ActionReference("Common/ToggleHUD");
            public static readonly ActionReference TogglePauseMenu = new ActionReference("Common/TogglePauseMenu");
            public static readonly ActionReference ToggleSpellBook = new ActionReference("Common/ToggleSpellBook");
        }

        /// <summary>
        /// The Category of these is "Adventure".
        /// </summary>
        public static class Adventure
        {
            public static readonly ActionReference KingdomOverviewCoop = new ActionReference("Adventure/KingdomOverviewCoop");
            public static readonly ActionReference KingdomOverviewMarketplace = new ActionReference("Adventure/KingdomOverviewMarketplace");
            public static readonly ActionReference KingdomOverviewOwnedEntities = new ActionReference("Adventure/KingdomOverviewOwnedEntities");
            public static readonly ActionReference KingdomOverviewResearch = new ActionReference("Adventure/KingdomOverviewResearch");
            public static readonly ActionReference KingdomOverviewTroopIncome = new ActionReference("Adventure/KingdomOverviewTroopIncome");
            public static readonly ActionReference MoveToDestination = new ActionReference("Adventure/MoveToDestination");
            public static readonly ActionReference NextCommander = new ActionReference("Adventure/NextCommander");
            public static readonly ActionReference NextTown = new ActionReference("Adventure/NextTown");
            public static readonly ActionReference QuickLoad = new ActionReference("Adventure/QuickLoad");
            public static readonly ActionReference QuickSave = new ActionReference("Adventure/QuickSave");
            /// <summary>
            /// SplitTroopSize1 to SplitTroopSize10 are ten separate identifiers; nothing here
            /// derives the number from the name.
            /// </summary>
            public static readonly ActionReference SplitTroopSize1 = new ActionReference("Adventure/SplitTroopSize1");
            public static readonly ActionReference SplitTroopSize2 = new ActionReference("Adventure/SplitTroopSize2");
            public static readonly ActionReference SplitTroopSize3 = new ActionReference("Adventure/SplitTroopSize3");
            public static readonly ActionReference SplitTroopSize4 = new ActionReference("Adventure/SplitTroopSize4");
            public static readonly ActionReference SplitTroopSize5 = new ActionReference("Adventure/SplitTroopSize5");
            public static readonly ActionReference SplitTroopSize6 = new ActionReference("Adventure/SplitTroopSize6");
            public static readonly ActionReference SplitTroopSize7 = new ActionReference("Adventure/SplitTroopSize7");
            public static readonly ActionReference SplitTroopSize8 = new ActionReference("Adventure/SplitTroopSize8");
            public static readonly ActionReference SplitTroopSize9 = new ActionReference("Adventure/SplitTroopSize9");
            public static readonly ActionReference SplitTroopSize10 = new ActionReference("Adventure/SplitTroopSize10");
            public static readonly ActionReference ToggleInfoMode = new ActionReference("Adventure/ToggleInfoMode");
        }

        /// <summary>
        /// The Category of this group's only action is "Battle".
        /// </summary>
        public static class Battle
        {
            public static readonly ActionReference ShowAllEnemyInfluence = new ActionReference("Battle/ShowAllEnemyInfluence");
        }

        /// <summary>
        /// The Category of these is "Camera".
        /// </summary>
        public static class Camera
        {
            public static readonly ActionReference MoveCamera = new ActionReference("Camera/MoveCamera");
            public static readonly ActionReference ResetZoom = new ActionReference("Camera/ResetZoom");
        }

        /// <summary>
        /// The category follows the text before the slash, so every action here is in "Gamepad",
        /// including names that begin with Adventure or WielderList.
        /// </summary>
        public static class Gamepad
        {
            public static readonly ActionReference AdventureEastButton = new ActionReference("Gamepad/AdventureEastButton");
            public static readonly ActionReference AdventureNorthButton = new ActionReference("Gamepad/AdventureNorthButton");
            public static readonly ActionReference AdventureSouthButton = new ActionReference("Gamepad/AdventureSouthButton");
            public static readonly ActionReference AdventureWestButton = new ActionReference("Gamepad/AdventureWestButton");
            public static readonly ActionReference CursorCancel = new ActionReference("Gamepad/CursorCancel");
            public static readonly ActionReference CursorConfirm = new ActionReference("Gamepad/CursorConfirm");
            public static readonly ActionReference DebugModifier = new ActionReference("Gamepad/DebugModifier");
            public static readonly ActionReference DebugShowBugReporter = new ActionReference("Gamepad/DebugShowBugReporter");
            public static readonly ActionReference ExpandTooltips = new ActionReference("Gamepad/ExpandTooltips");
            public static readonly ActionReference MoveCursor = new ActionReference("Gamepad/MoveCursor");
            public static readonly ActionReference OpenTroopHUD = new ActionReference("Gamepad/OpenTroopHUD");
            public static readonly ActionReference SelectKingdomHUD = new ActionReference("Gamepad/SelectKingdomHUD");
            public static readonly ActionReference SelectTownList = new ActionReference("Gamepad/SelectTownList");
            public static readonly ActionReference SelectWielderList = new ActionReference("Gamepad/SelectWielderList");
            public static readonly ActionReference ShowDebugTooltips = new ActionReference("Gamepad/ShowDebugTooltips");
            public static readonly ActionReference Tutorial = new ActionReference("Gamepad/Tutorial");
            public static readonly ActionReference UIExtraButton1 = new ActionReference("Gamepad/UIExtraButton1");
            public static readonly ActionReference UIExtraButton2 = new ActionReference("Gamepad/UIExtraButton2");
            public static readonly ActionReference WielderListLevelUp = new ActionReference("Gamepad/WielderListLevelUp");
            public static readonly ActionReference WielderListMoveToDestination = new ActionReference("Gamepad/WielderListMoveToDestination");
            public static readonly ActionReference WielderListOpenSpellbook = new ActionReference("Gamepad/WielderListOpenSpellbook");
            public static readonly ActionReference WielderListOpenWielderSheet = new ActionReference("Gamepad/WielderListOpenWielderSheet");
        }

        /// <summary>
        /// The Category of these is "Trailer"; the underscore in their names has no meaning to
        /// Category.
        /// </summary>
        public static class Trailer
        {
            public static readonly ActionReference Lighting_Heavy = new ActionReference("Trailer/Lighting_Heavy");
            public static readonly ActionReference Lighting_Light = new ActionReference("Trailer/Lighting_Light");
        }
    }

    // One rebindable action as the hotkey page shows it; currentOverride is null while the
    // default binding applies.
    public struct BindingContainer
    {
        /// <summary>
        /// action identifies the binding; categoryName and subCategoryName are separate strings and
        /// are not derived from action.Category here.
        /// </summary>
        public ActionReference action;
        public string categoryName;
        public string subCategoryName;
        /// <summary>
        /// The binding strings are stored as given; their format is not checked in these types.
        /// </summary>
        public string defaultBinding;
        public string currentOverride;
    }

    public struct BindingMetadata
    {
        public string IconSpriteName;
    }

    public struct RebindingResponse
    {
        /// <summary>
        /// Names the action that a rebinding attempt was for, with its outcome in result and any
        /// text for the player in message.
        /// </summary>
        public ActionReference action;
        public RebindingResult result;
        public string message;
    }
}
