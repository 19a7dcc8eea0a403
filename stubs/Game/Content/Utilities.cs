// Stand-in for the game's common utilities: long-running operations and their progress, add-ons, colour tables and the camera helpers.
using System;
using Cinemachine;
using UnityEngine;

namespace SongsOfConquest.Common.Utilities
{
    // What a running operation reports to the loading screen.
    public class OnProgressPayload
    {
        public float ProgressPercent;
        public string LoadingText;
        public string TitleText;
        public string GameTypeText;
        public int LoadingScreenId;
        public FactionTypes Faction = FactionTypes.None;
    }

    // A long-running operation (loading a game, joining one...): started once, reports its progress.
    public interface IAsyncOperation
    {
        Action<OnProgressPayload> OnProgress { get; set; }
        void Start();
    }

    public interface IAddonManager
    {
        int AllAsInt { get; }
    }

    // The add-ons the player owns: none (ownership checks answer "not owned").
    public class AddonManager : IAddonManager
    {
        public int AllAsInt => (int)Addons.Addon.None;
    }
}

namespace SongsOfConquest
{
    // The colours the interface gives essences and threat levels.
    public static class ColorUtilities
    {
        public static class EssenceColors
        {
            public static readonly Color Order = new Color(0.93f, 0.82f, 0.35f);
            public static readonly Color Creation = new Color(0.35f, 0.75f, 0.35f);
            public static readonly Color Chaos = new Color(0.85f, 0.3f, 0.25f);
            public static readonly Color Arcana = new Color(0.35f, 0.55f, 0.95f);
            public static readonly Color Destruction = new Color(0.55f, 0.3f, 0.7f);
            public static readonly Color Double = new Color(0.8f, 0.8f, 0.8f);
        }

        public static class EssenceColorsDark
        {
            public static readonly Color Order = EssenceColors.Order * 0.6f;
            public static readonly Color Creation = EssenceColors.Creation * 0.6f;
            public static readonly Color Chaos = EssenceColors.Chaos * 0.6f;
            public static readonly Color Arcana = EssenceColors.Arcana * 0.6f;
            public static readonly Color Destruction = EssenceColors.Destruction * 0.6f;
        }

        public static class EssenceColorsHighlight
        {
            public static readonly Color Order = Color.Lerp(EssenceColors.Order, Color.white, 0.4f);
            public static readonly Color Creation = Color.Lerp(EssenceColors.Creation, Color.white, 0.4f);
            public static readonly Color Chaos = Color.Lerp(EssenceColors.Chaos, Color.white, 0.4f);
            public static readonly Color Arcana = Color.Lerp(EssenceColors.Arcana, Color.white, 0.4f);
            public static readonly Color Destruction = Color.Lerp(EssenceColors.Destruction, Color.white, 0.4f);
        }

        public static class ThreatLevelColors
        {
            public static readonly Color Unknown = Color.gray;
        }
    }
}

namespace SongsOfConquest.Common.Utilities.ColorUtilities
{
    public static class GameColors
    {
        public static readonly Color Highlight = Color.yellow;
    }
}

namespace SongsOfConquest.Addons
{
    [Flags]
    public enum Addon
    {
        None = 0,
    }
}

namespace SongsOfConquest.Utilities
{
    public interface ICameraLookup
    {
        Camera GetBrainCamera();
        CinemachineBrain GetBrain();
    }

    // Finds the Cinemachine brain and the camera it drives.
    public class CameraLookup : ICameraLookup
    {
        // The camera that the brain drives; without a brain, the main camera.
        public Camera GetBrainCamera()
        {
            CinemachineBrain brain = GetBrain();
            return brain != null ? brain.GetComponent<Camera>() : Camera.main;
        }

        // The brain, wherever it stands: while a scene loads over another (the adventure over a finished battle), the main camera may be the other scene's.
        public CinemachineBrain GetBrain()
        {
            return UnityEngine.Object.FindObjectOfType<CinemachineBrain>();
        }
    }

    // Lets the player zoom the camera; tells listeners when the zoom changes.
    public class CameraZoomer : MonoBehaviour
    {
        public static event Action OnZoomChanged;

        [SerializeField] private float _zoom = 1f;

        public bool EnableZoom { get; set; } = true;

        public float Zoom
        {
            get => _zoom;
            set
            {
                if (!EnableZoom || Mathf.Approximately(_zoom, value))
                {
                    return;
                }
                _zoom = value;
                OnZoomChanged?.Invoke();
            }
        }
    }
}
