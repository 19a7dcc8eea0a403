using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Audio
{
    // Where sounds are heard from.
    public interface IAudioListenerController
    {
        ITransform ListenerTransform { get; }
    }

    // The listener is an object of its own, created when first asked for.
    public class AudioListenerController : IAudioListenerController
    {
        private UnityTransform _listener;

        public ITransform ListenerTransform
        {
            get
            {
                if (_listener == null)
                {
                    _listener = new GameObject("AudioListener").AddComponent<UnityTransform>();
                }

                return _listener;
            }
        }
    }
}
