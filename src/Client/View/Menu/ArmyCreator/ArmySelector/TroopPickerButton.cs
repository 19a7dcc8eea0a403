/*
 * Shows one troop's portrait on a button. LoadTroop destroys the previous portrait and creates the
 * sprite for the new troop; in the callback given to Wait, the sprite's animation is paused and
 * rewound, so the button shows a still image.
 */
using UnityEngine;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector {
    public class TroopPickerButton : UIButton, ITroopPickerButton {
        [SerializeField]
        private UITransform _portraitContainer;

        public void LoadTroop(ITroopLookup troopLookup,TroopReference reference) {
            _portraitContainer.DestroyAllChildren();
            troopLookup.InstantiateUISprite(reference, _portraitContainer.MonoTransform, true).Wait(x=> {
                x.Pause();
                x.Rewind();
            });
        }
	}
}
