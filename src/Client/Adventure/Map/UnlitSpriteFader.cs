/*
 * Each frame, overwrites the alpha of every assigned SpriteMesh with Fade while keeping its RGB,
 * so animating Fade between 0 and 1 fades the whole group together.
 */
using SongsOfConquest.Client.Animation.Internal;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Map
{
    public class UnlitSpriteFader : MonoBehaviour
    {
        [Range(0f, 1f)]
        public float Fade = 1f;

        [SerializeField]
        private SpriteMesh[] _sprites;

        private void Update()
        {
            if (_sprites != null)
            {
                for (int i = 0; i < _sprites.Length; i++)
                {
                    var col = _sprites[i].Color;
                    _sprites[i].Color = new Color(col.r, col.g, col.b, Fade);
                }
            }
        }
    }
}
