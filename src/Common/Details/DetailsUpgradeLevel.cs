/*
 * Exposes a label and two serialized lists of GameObjects, frames and fills, for callers to show
 * or hide when they draw a level.
 */
#region

using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using UnityEngine;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsUpgradeLevel : UITransform, IDetailsUpgradeLevel {
        [SerializeField] private UITextMesh _label;
        [SerializeField] private List<GameObject> _frames;
        [SerializeField] private List<GameObject> _fills;
        public UITextMesh Label => _label;
        /// <summary>
        /// Frames and Fills return the serialized lists themselves, so a caller that adds or
        /// removes items changes this component's lists.
        /// </summary>
        public List<GameObject> Frames => _frames;
        public List<GameObject> Fills => _fills;
    }
}
