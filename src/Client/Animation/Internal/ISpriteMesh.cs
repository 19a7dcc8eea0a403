/*
 * Declares settable sprite, color, material, visibility and horizontal flip for one sprite mesh.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Animation.Internal {
    public interface ISpriteMesh {
        public Sprite Sprite { get; set; }
        public Color Color { get; set; }
        public Material Material { get; set; }
        public bool Visible { get; set; }
        public bool FlipX { get; set; }
    }
}
