/*
 * Declares a pause menu blocker that can be shown or hidden and reports clicks through a callback.
 */
using SongsOfConquest.Common.Entities;
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public interface IPauseMenuUIBlocker
    {
        Action OnBlockerClicked { get; set; }
        void ShowBlocker();
        void HideBlocker();
    }
}
