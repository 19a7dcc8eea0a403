/*
 * Shows an animated troop portrait for a faction in the local team's colour. SetupTroopPreview
 * builds a fixed Basic troop reference for the faction. SetTroop copies the animation from that
 * unit's visual prefab into the portrait animator.
 */
using UnityEngine;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class PurchaseTroopPreview : MonoBehaviour
    {
        [SerializeField] 
        private UISpriteAnimator _portraitSpriteAnimator;
        
        [Inject]
        private IFactionLookup _factionLookup;
        
        [Inject]
        private IClientAdventureFacade _facade;
        
        public void SetupTroopPreview(int factionIndex)
        {
            TroopReference troopReference = new TroopReference(factionIndex, 2, TroopUpgradeType.Basic);
            SetTroop(troopReference);
        }
        
        private void SetTroop(TroopReference troopReference)
        {
            var unitVisualDefinition = _factionLookup.GetUnitVisualDefinition(troopReference);
            var animator = unitVisualDefinition.Prefab.GetComponent<ISpriteAnimator>();
            var animation = animator.Animation;
            
            _portraitSpriteAnimator.Animation = animation;
            _portraitSpriteAnimator.Generate(true);
            
            // A new TeamColorController is added to the portrait object on each call. It is
            // coloured with the colour of the team that is currently in local control.
            var teamColorController = _portraitSpriteAnimator.gameObject.AddComponent<MapEntities.TeamColorController>();

            teamColorController.Color = _facade.Teams.LocalTeamInControl.Color;
        }
    }
}
