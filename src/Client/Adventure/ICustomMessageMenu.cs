/*
 * Declares a two-button message menu. It takes already localized header, body and button texts,
 * one callback per button and an enabled flag for each side.
 */
using System;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure {
    public interface ICustomMessageMenu {
        public Async Show(string localizedHeader, string localizedBody, string localizedNegativeButton, string localizedPositiveButton, Action negativeButtonCallback, Action rightPositiveCallback, bool leftButtonEnabled, bool rightButtonEnabled);
        public void Hide(bool playSound);
    }
}
