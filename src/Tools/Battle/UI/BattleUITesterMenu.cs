/*
 * Unity menu component for testing the battle UI. It receives a battle facade and a spell lookup
 * through Zenject injection. It asks to be shown on start, and its Active flag is the GameObject's
 * own active state, so showing or hiding the menu switches the object on or off.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Localization;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Presentation.UI;
using SongsOfConquest.Client.Presentation.UI.Icons;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Tools.Battle.UI
{
    public class BattleUITesterMenu : MonoBehaviour, IMenu, IPoolable
    {
        /// <summary>
        /// Set by Zenject field injection, since Unity creates MonoBehaviours itself; null until
        /// injection has run.
        /// </summary>
        [Inject] private IClientBattleFacade _battleFacade;
        [Inject] private ISpellsLookup _spellsLookup;
       

        /// <summary>
        /// Tells the menu system to display this menu as soon as it starts.
        /// </summary>
        public bool ShowOnStart => true;
        /// <summary>
        /// Uses activeSelf, so the value follows only this object's own flag; a deactivated parent
        /// can hide the menu while this still reads true.
        /// </summary>
        public bool Active { get => gameObject.activeSelf; set => gameObject.SetActive(value); }
   
        public void OnOpened()
        {
            
        }

        public void OnClosed()
        {
            
        }

        public void AddAllSpells()
        {
          
        }

        public void AddRandomSpell()
        {
           
        }

        public void RemoveRandomSpell()
        {
          
        }

        private void AddSpell(ISpellDefinition spell, ICommanderState commander)
        {
           
        }

        private ISpellDefinition GetRandomUnusedSpell()
        {
           return null;

        }

        public void CastSelectedSpell()
        {
           
        }

        public void CastRandomSpell()
        {
          
        }


        private void CastSpell(ISpellDefinition spell)
        {
            
        }

        private List<ISpellDefinition> GetAllInvalidSpells()
        {
            return null;
        }

        private List<ISpellDefinition> GetAllValidSpells()
        {
          

            return null;
        }

        public void SetAttackerAsCurrentTeam()
        {
          
        }

        public void SetDefenderAsCurrentTeam()
        {
          
        }

        public void ToggleAttackerLocal()
        {
           
        }

       
    }
}
