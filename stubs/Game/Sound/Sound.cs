// Stand-in for the game's sound engine bridge: plays nothing, keeps what was asked (events, parameters, states, volume).
using System.Collections.Generic;
using UnityEngine;

namespace Fennelia.Sound
{
    public interface IEventController
    {
        string Key { get; }

        bool IsActive { get; }

        void Stop();
    }

    public interface ISoundManager
    {
        IEventController PostEvent(string key, GameObject gameObject = null);

        void TryPlayUnityClipOrPostEvent(Object clip, string key);

        void SetRTCPValue(string name, float value);

        void SetSwitch(string group, string value, GameObject gameObject);

        void SetState(string group, string state);

        void SetMasterVolume(float volume);

        float GetMasterVolume();
    }

    // A posted event: active until stopped, as nothing is played that could end it.
    public class EventController : IEventController
    {
        public EventController(string key, GameObject gameObject)
        {
            Key = key;
            GameObject = gameObject;
            IsActive = true;
        }

        public string Key { get; }

        public GameObject GameObject { get; }

        public bool IsActive { get; private set; }

        public void Stop()
        {
            IsActive = false;
        }
    }

    public class SoundManager : ISoundManager
    {
        private static SoundManager _instance;

        // The last one made; one is made on first use when nothing made it yet.
        public static SoundManager Instance => _instance ?? new SoundManager();

        public static bool IsWwiseLoggingEnabled { get; set; }

        // The client's debug setting of extensive sound logs (console toggle-wwise-logs) prints the events as well.
        [Zenject.InjectOptional] private global::SongsOfConquest.Client.Settings.IClientSettings _clientSettings;

        public SoundManager()
        {
            _instance = this;
        }

        public List<EventController> PostedEvents { get; } = new List<EventController>();

        public List<Object> PlayedClips { get; } = new List<Object>();

        public Dictionary<string, float> RtpcValues { get; } = new Dictionary<string, float>();

        public Dictionary<(GameObject, string), string> Switches { get; } = new Dictionary<(GameObject, string), string>();

        public Dictionary<string, string> States { get; } = new Dictionary<string, string>();

        public float MasterVolume { get; private set; } = 100f;

        public IEventController PostEvent(string key, GameObject gameObject = null)
        {
            var controller = new EventController(key, gameObject);
            PostedEvents.Add(controller);
            if (IsWwiseLoggingEnabled || _clientSettings != null && _clientSettings.Debug.ShowExtensiveWWiseLogs)
            {
                Debug.Log($"Sound event posted: {key}" + (gameObject != null ? $" on {gameObject.name}" : string.Empty));
            }
            return controller;
        }

        public void TryPlayUnityClipOrPostEvent(Object clip, string key)
        {
            if (clip != null)
            {
                PlayedClips.Add(clip);
                return;
            }
            PostEvent(key);
        }

        public void SetRTCPValue(string name, float value)
        {
            RtpcValues[name] = value;
        }

        public void SetSwitch(string group, string value, GameObject gameObject)
        {
            Switches[(gameObject, group)] = value;
        }

        public void SetState(string group, string state)
        {
            States[group] = state;
        }

        public void SetMasterVolume(float volume)
        {
            MasterVolume = volume;
        }

        public float GetMasterVolume()
        {
            return MasterVolume;
        }
    }

    public static class SoundUtilities
    {
        // A line's own sound key wins; a line without one has no voice-over.
        public static string GetBestSoundKey(string soundKey, string messageKey)
        {
            return string.IsNullOrEmpty(soundKey) ? null : soundKey;
        }
    }
}

namespace SongsOfConquest.Client.Sound
{
    internal static class NamespaceMarker
    {
    }
}
