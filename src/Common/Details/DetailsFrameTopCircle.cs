/*
 * Exposes one serialized Image as Icon so callers can set its sprite; the component holds no other
 * logic.
 */
#region

using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsFrameTopCircle : UITransform, IDetailsFrameTopCircle {
        [SerializeField] private Image _icon;

        public Image Icon => _icon;
    }
}
