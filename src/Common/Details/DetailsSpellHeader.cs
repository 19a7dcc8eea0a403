/*
 * Exposes a header and a sub header text mesh through IUITextMesh so callers set both lines
 * independently; the component has no behaviour.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsSpellHeader : UITransform, IDetailsSpellHeader {
        [SerializeField] private UITextMesh _header;
        [SerializeField] private UITextMesh _subHeader;

        public IUITextMesh Header => _header;
        public IUITextMesh SubHeader => _subHeader;
    }
}
