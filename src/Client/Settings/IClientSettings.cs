using System;

namespace SongsOfConquest.Client.Settings
{
    // The player's client-side settings. OnSettingsChanged fires after any of them, including the
    // debug, cheat and gamepad groups, changes value.
    public interface IClientSettings
    {
        event Action OnSettingsChanged;

        UISize UISize { get; set; }

        GraphicsQuality GraphicsQuality { get; set; }

        EnergySaveType EnergySave { get; set; }

        // Frames per second to cap at; -1 leaves the frame rate uncapped.
        int TargetFramerate { get; set; }

        bool UseVSync { get; set; }

        bool EnableBloom { get; set; }

        bool EnableDOF { get; set; }

        bool EnableMods { get; set; }

        // Master volume of the sound, from 0 to 100.
        float MasterVolume { get; set; }

        bool EnableCloseupCamera { get; set; }

        bool BattleSlowmotionExit { get; set; }

        bool ShowWinter2022ThemeInMainMenu { get; set; }

        bool LevelEditorAutoLoadPrevious { get; set; }

        bool LevelEditorShowGizmos { get; set; }

        bool UseAdventureMusicInLevelEditor { get; set; }

        bool AllowLargerStackSizesInLevelEditor { get; set; }

        string BattleOnlySelectedArmy { get; set; }

        // The chosen screen resolution in its text form.
        string StoredResolution { get; set; }

        ClientDebugSettings Debug { get; }

        ClientCheatSettings Cheats { get; }

        ClientGamepadSettings Gamepad { get; }

        // Render scale is kept per quality level.
        float GetRenderScale(GraphicsQuality quality, float defaultValue);

        void SetRenderScale(GraphicsQuality quality, float value);
    }
}
