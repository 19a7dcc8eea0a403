using System;

namespace SongsOfConquest.Client.InputManagement
{
    // Priority of an input registration. For each action the registration at the highest level
    // wins, and a button poller also blocks every lower level. Names on the same value are one
    // layer. Any and Always are never blocked and block nothing.
    public enum InputLevel
    {
        // Gameplay and HUD
        Unity = 0,
        Common = 0,
        Global = 0,
        Global_Normal = 0,
        ClientInput = 0,
        Level1 = 0,
        PlayerTurn = 0,
        Adventure = 0,
        Battle = 0,
        BattleController = 0,
        AbilityTargeting = 0,
        Level13_Trailer = 0,

        // Menus
        Low = 10,
        AdventureMenu = 10,
        Management = 10,
        Menu = 10,
        Menu1 = 10,
        UI = 10,
        UIPanel = 10,
        Screen = 10,
        PopUpMenu = 10,
        CharacterMenus = 10,
        STACKABLE_MENU = 10,
        Codex = 10,
        Mod = 10,
        BATTLE_TROOP_INFO = 10,

        // Pages and modal parts inside menus
        TownRecruitmentPage = 20,
        InventoryArtifactActions = 20,
        InteractionMenu = 20,
        Menu_Interactions = 20,
        UseItemWheel = 20,
        ModalInput = 20,
        ModalWindow = 20,
        MODAL = 20,
        LayeredUI = 20,
        Menu_TooltipLayer = 20,
        AimDirectorFocused = 20,
        O_OptionsMenu = 20,

        // Popups
        PopUp = 30,
        Popup = 30,
        QueuedPopup = 30,
        GlobalPopup = 30,

        // Full-screen overlays
        Pause = 40,
        Cutscene = 40,

        // System
        System = 50,
        Blocker = 50,
        Highest = 50,

        // Never blocked
        Any = 1000,
        Always = 1000
    }

    // The control scheme in use. The many names are spellings of the two schemes.
    public enum InputMode
    {
        KeyboardMouse = 0,
        KeyboardAndMouse = 0,
        MouseKeyboard = 0,
        KBM = 0,
        Keyboard = 0,
        Mouse = 0,
        Pointer = 0,

        Gamepad = 1,
        GamePad = 1,
        GAMEPAD = 1,
        Controller = 1,
        ControllerInput = 1,
        GamepadAndKeyboard = 1,
        GamepadOrKeyboard = 1,
        Interactive = 1,
        TouchPad = 1,
        SpecialCase = 1,
        Menu = 1
    }

    [Flags]
    public enum InputModeMask
    {
        Keyboard = 1,
        Controller = 2
    }

    public static class InputModeMaskExtensions
    {
        public static bool Contains(this InputModeMask mask, InputMode mode)
        {
            InputModeMask flag = mode == InputMode.Gamepad ? InputModeMask.Controller : InputModeMask.Keyboard;
            return (mask & flag) != 0;
        }
    }

    // The model of the connected gamepad. Xbox and Playstation are the families of the newest pads.
    public enum GamepadType
    {
        Unknown,
        Xbox360Controller,
        XboxOneController,
        ProController,
        JoyConLeft,
        PS5Controller,
        SteamDeckController,
        Platform,
        Xbox = XboxOneController,
        Playstation = PS5Controller
    }

    public enum MouseButton
    {
        Left,
        Right,
        Middle
    }

    public enum RebindingResult
    {
        Success,
        DuplicateBind,
        CancelledByUser
    }
}
