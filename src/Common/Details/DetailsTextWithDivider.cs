/*
 * Exposes a symbol text mesh and a main text mesh through IUITextMesh so callers can set the two
 * texts separately.
 */
#region

using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsTextWithDivider : UITransform, IDetailsTextWithDivider {
        [SerializeField] private UITextMesh _symbolTextMesh;

        [SerializeField] private UITextMesh _textMesh;

        public IUITextMesh SymbolTextMesh => _symbolTextMesh;
        public IUITextMesh TextMesh => _textMesh;
    }
}
