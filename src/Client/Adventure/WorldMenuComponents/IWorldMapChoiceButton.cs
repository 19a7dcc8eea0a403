/*
 * Declares a pooled choice button for world menus. It exposes its text, button, selection proxy,
 * tooltip and input icon, and can show a troop, a reward image or text only. It also carries a
 * button index and a data index.
 */
using SongsOfConquest.Client.InputManagement.Icons;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.WorldMenuComponents
{
    public interface IWorldMapChoiceButton : IUITransform, ITransform, IPoolable
    {
        public IUITextMesh TypeTextMesh { get; }
        public UIButton Button { get; }
        public UISelectionProxy SelectionProxy { get; }
        public StaticTooltipLocation StaticTooltip { get; }
        public InputIcon InputIcon { get; }
        public void ShowTroop(ITroopLookup troopLookup, TroopReference troopReference, TroopReplacementMaterialType troopReplacementMaterialType);
        public void ShowRewardImage(Sprite sprite, bool scaleUpIcon = false);
        public void SetTextOnly();
        public bool Interactable { get; set; }
        /// <summary>
        /// ButtonIndex and DataIndex are separate settable values, mirroring the index names in
        /// IWorldChoiceMenu's results.
        /// </summary>
        public int ButtonIndex { get; set; }

        public int DataIndex { get; set; }

        public void Select();
        public void Deselect();

        /// <summary>
        /// This is a settable Action, so plain assignment replaces any prior handler.
        /// </summary>
        public Action OnDoubleClicked { get; set; }
    }
}
