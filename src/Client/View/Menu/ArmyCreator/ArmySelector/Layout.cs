/*
 * Arranges the army selector for one side. It decides which panel sits on the left or right,
 * whether the world-space army slot row is mirrored, and which color tints the slots. UpdateLayout
 * chooses the side and team. On every LateTick the slot row is moved horizontally to follow the
 * left panel's screen position, so the row tracks that panel each frame. Show and Hide toggle only
 * the slot row.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public class Layout : ILateTickable
    {
        public enum LayoutType
        {
            Attacker,
            Defender,
            Online
        }

        public class Settings
        {
            public IUITransform LeftTransform = null;
            public IUITransform RightTransform = null;
            public IUITransform CommanderPortraitTransform = null;
            public ITransform ArmySlotsTransform = null;
            /// <summary>
            /// Every sprite in this array is tinted with the same color on each UpdateLayout.
            /// </summary>
            public IUISprite[] ArmySlots = null;
        }

        private Settings _settings = null;
        private ITeamColorManifest _teamColorManifest = null;
        private ICameraLookup _cameraLookup = null;

        public Layout(Settings settings,
            ITeamColorManifest teamColorManifest,
            ICameraLookup cameraLookup)
        {
            if (settings == null)
            {
                throw new System.ArgumentNullException(nameof(settings));
            }

            if (teamColorManifest == null)
            {
                throw new System.ArgumentNullException(nameof(teamColorManifest));
            }

            _settings = settings;
            _teamColorManifest = teamColorManifest;
            _cameraLookup = cameraLookup;
        }

        /// <summary>
        /// The team-0 layout keeps the default order with team 0's color. Defender mirrors the
        /// layout and uses team 1. Online keeps the default order with team -1, which selects the
        /// neutral color.
        /// </summary>
        public void UpdateLayout(LayoutType layout)
        {
            switch (layout)
            {
                case LayoutType.Attacker:

                    UpdateLayout(left: true, team: 0);

                    break;

                case LayoutType.Defender:

                    UpdateLayout(left: false, team: 1);

                    break;

                case LayoutType.Online:

                    UpdateLayout(left: true, team: -1);

                    break;
            }
        }

        private void UpdateLayout(bool left, int team)
        {
            // When left is true, LeftTransform stays first among its siblings. Otherwise the two
            // panels and the portrait swap ends.
            if (left)
            {
                _settings.LeftTransform.MakeFirstSibling();
                _settings.RightTransform.MakeLastSibling();
                _settings.CommanderPortraitTransform.MakeFirstSibling();
                // An x size of -1 mirrors the slot row horizontally, so the slots flip sides
                // without each slot being moved.
                _settings.ArmySlotsTransform.Size = new Vector3(1, 1, 1);
            }
            else
            {
                _settings.LeftTransform.MakeLastSibling();
                _settings.RightTransform.MakeFirstSibling();
                _settings.CommanderPortraitTransform.MakeLastSibling();
                _settings.ArmySlotsTransform.Size = new Vector3(-1, 1, 1);
            }

            var color = Color.white;

            // Any negative team means neutral, and team 1 gets team 1's Primary color. The white
            // default is always replaced by one of these two branches.
            if (team >= 0)
            {
                color = _teamColorManifest.GetTeamColor(team).Primary;
            }
            else
            {
                color = _teamColorManifest.NeutralColor.Primary;
            }

            foreach (var slot in _settings.ArmySlots)
            {
                slot.SpriteColor = color;
            }
        }

        /// <summary>
        /// Runs after the frame's updates, so the panel's position is final. The panel position is
        /// treated as a screen point and converted through the brain camera. Only x is copied, so
        /// the slot row keeps its own y.
        /// </summary>
        public void LateTick()
        {
            var x = _cameraLookup.GetBrainCamera().ScreenToWorldPoint(_settings.LeftTransform.Position).x;
            _settings.ArmySlotsTransform.Position = new Vector2(x, _settings.ArmySlotsTransform.Position.y);
        }

        public void Show()
        {
            _settings.ArmySlotsTransform.Active = true;
        }

        public void Hide()
        {
            _settings.ArmySlotsTransform.Active = false;
        }
    }
}
