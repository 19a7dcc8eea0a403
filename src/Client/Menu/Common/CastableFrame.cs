using UnityEngine;

namespace SongsOfConquest.Client.Menu.Common
{
    // The frame drawn around a castable button (a spell, an ability) for its state.
    public class CastableFrame
    {
        public CastableFrame(Sprite sprite)
        {
            Sprite = sprite;
        }

        public Sprite Sprite { get; }
    }
}
