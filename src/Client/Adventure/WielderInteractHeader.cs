/*
 * Fills the header shown when interacting with a commander: a team-coloured custom name, the
 * commander's troop HUD, a large portrait that loads asynchronously, and a close button. Setup
 * takes the commander state and an optional map entity. That entity supplies the recruitment pool
 * for the troop HUD and the name key, looked up on the entity and then on its parent. Clicks on
 * the close button are forwarded through OnCloseButtonClicked, which is wired in Awake and unwired
 * in OnDestroy.
 */
using System;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Client.Gamestate;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Adventure
{
    public class WielderInteractHeader : MonoBehaviour
    {
        [SerializeField]
        UIButton _closeButton;
        [SerializeField]
        UIImage _wielderPortrait;
        [SerializeField]
        TroopHUD _troopHUD;
        [SerializeField]
        GameObject _customNameContainer;
        [SerializeField]
        UITextMesh _customNameText;
        [Inject]
        IWielderLookup _wielderLookup;
        [Inject]
        IClientAdventureFacade _adventureFacade;
        [Inject]
        ILocalizationHandler _localizationHandler;
        [Inject]
        IInputManager _inputManager;

        public Action OnCloseButtonClicked;

        /// <summary>
        /// Not cleared when Setup gets no map entity, so such a call passes the pool from an
        /// earlier call on to the troop HUD.
        /// </summary>
        IRecruitmentPoolComponent _recruitmentPoolComponent;
        
        

        

        public void Setup(ICommanderState commanderState, IMapEntity mapEntity = null, bool showCloseButton = true)
        {
            if (mapEntity != null)
            {
                _recruitmentPoolComponent = mapEntity.GetComponent<IRecruitmentPoolComponent> ();
            }

            // With no entity the key is empty, which hides the name container; the colour always
            // comes from the commander's team.
            string name = mapEntity == null ? "" : GetCustomName(mapEntity);
            int color = _adventureFacade.Teams.Get(commanderState.TeamId).Color;
            ForceCustomName (name, color);
            

            _troopHUD.SetOwner (commanderState.Id, TroopParentType.Commander, false, -1, _recruitmentPoolComponent);
            // The callback runs when loading completes, so the sprite, frame setup and details are
            // applied after Setup has returned; SetupLargePortrait runs only after the sprite is
            // assigned.
            _wielderLookup.Get (commanderState.Reference).LoadPortrait (CommanderPortraitType.Large).Wait (x =>
            {
                _wielderPortrait.Sprite = x;
                CommanderHUDPortrait.SetupLargePortrait (_wielderPortrait.GetImage ());
                _wielderPortrait.SetDetails (_adventureFacade.Commanders.GetDetails (commanderState.Id, false));
            });
            
           

            // Under gamepad input the button stays hidden even when showCloseButton is true.
            _closeButton.gameObject.SetActive (showCloseButton && _inputManager.CurrentInputMode !=InputMode.Gamepad);
        }
        
        private string GetCustomName(IMapEntity entity)
        {
            // Holds a localization key, not display text; ForceCustomName resolves it.
            string customNameKey = string.Empty;
            if (entity.TryGetCustomNameKey(out customNameKey))
            {
                return customNameKey;
            }
            
            // Falls back to the parent's key. With no parent the result stays empty; otherwise it
            // is whatever the parent's TryGetCustomNameKey wrote.
            IMapEntity parentEntity = _adventureFacade.MapEntities.GetParentEntity(entity);

            if (parentEntity != null)
            {
                parentEntity.TryGetCustomNameKey(out customNameKey );
            }

            return customNameKey;
        }

        void Awake ()
        {
            _closeButton.OnClicked += HandleCloseClicked;
        }

        void OnDestroy ()
        {
            _closeButton.OnClicked -= HandleCloseClicked;
        }

        void HandleCloseClicked ()
        {
            OnCloseButtonClicked.SafeInvoke ();
        }

        public void ForceCustomName(string customName, int colorIndex)
        {
            // A null or empty key hides the container, but the text and colour are still set.
            _customNameContainer.SetActive(!string.IsNullOrEmpty(customName));
            _customNameText.Text = _localizationHandler.GetText(customName);
            // Needs an ITeamColorNode on the container object, or GetComponent returns null and
            // this line throws.
            _customNameContainer.GetComponent<ITeamColorNode>().Color = colorIndex;
        }
    }
}
