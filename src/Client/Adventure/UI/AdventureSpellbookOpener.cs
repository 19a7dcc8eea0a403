/*
 * Wraps a SpellBook in a GameObject that is shown for a commander and closed silently when a new
 * round starts or the turn queue changes. Quickbar edits from the spellbook are forwarded to the
 * facade commands. The injected Initialize subscribes to the events, and UnregisterAll removes
 * them on destroy or when a scene load starts. A commander shown with an empty quickbar first gets
 * every spell its essence can currently pay for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class AdventureSpellbookOpener : MonoBehaviour
    {
        [SerializeField] private SpellBook _spellBook;
        [SerializeField] private RectTransform _gamepadSpellbookLocation;
        [SerializeField] private RectTransform _gamepadSpellTooltipLocation; 

        /// <summary>
        /// Invoked only for closes that are not silent, such as the spellbook's own close request.
        /// Closes caused by round and turn changes stay silent.
        /// </summary>
        public Action OnClosed;
        public bool IsOpen => _spellBook.IsOpen;
        
        [Inject] private IClientAdventureFacade _clientAdventureFacade;
        [Inject] private ISpellsLookup _spellsLookup;
        [Inject] private ISceneLoader _sceneLoader;

        /// <summary>
        /// Zenject calls [Inject] methods after field injection, so the injected fields are usable
        /// here. A book that is not open is closed silently, which also deactivates this
        /// GameObject.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _spellBook.OnQuickbarUpdated += HandleQuickbarUpdated;
            _spellBook.OnRequestClose += HandleRequestClose;
            _clientAdventureFacade.Commands.OnNewRound += HandleNewRound;
            _clientAdventureFacade.Commands.OnTurnQueueUpdated += HandleTurnStyleUpdated;
            _sceneLoader.OnSceneLoadStarted += HandleSceneLoadStarted;
            
            _spellBook.GamepadLocation = _gamepadSpellbookLocation;
            _spellBook.GamepadTooltipLocation = _gamepadSpellTooltipLocation;
            
            if (!IsOpen)
            {
                Close(true);
            }
        }

        /// <summary>
        /// The quickbar is seeded before Show so that the spellbook receives the filled array.
        /// </summary>
        public void ShowForCommander(ICommanderState commanderState)
        {
            CheckForInitialQuickbarSpells(commanderState);
            gameObject.SetActive(true);
            _spellBook.Show(commanderState);
        }

        private void HandleQuickbarUpdated(int commanderId, int[] quickbar)
        {
            _clientAdventureFacade.Commands.UpdateSpellbookQuickbar(commanderId, quickbar);
        }

        private void HandleRequestClose()
        {
            Close();
        }

        private void HandleUIBlockerClicked()
        {
            Close();
        }

        /// <summary>
        /// Only an empty quickbar is filled; a non-empty one is never changed. For example, with
        /// spells A, B and C where only A and C are affordable, the quickbar becomes [A, C] in
        /// lookup order, is stored on the state and is sent to the facade.
        /// </summary>
        private void CheckForInitialQuickbarSpells(ICommanderState commanderState)
        {
            if (commanderState.SpellbookQuickbar.Length == 0)
            {
                var newSpellbookQuickbar = new List<int>();
                foreach (var spell in _spellsLookup.GetAllSpellDefinitions())
                {
                    if (commanderState.EssenceWallet.CanAffordToCast(spell))
                        newSpellbookQuickbar.Add((int)spell.Id);
                }
            
                commanderState.SpellbookQuickbar = newSpellbookQuickbar.ToArray();
                _clientAdventureFacade.Commands.UpdateSpellbookQuickbar(commanderState.Id, newSpellbookQuickbar.ToArray());
            }
        }

        public void Close(bool silentClose = false)
        {
            gameObject.SetActive(false);
            _spellBook.Close(silentClose);
            if (!silentClose)
            {
                OnClosed?.Invoke();
            }
        }
        
        private void HandleNewRound(OnNewRoundPayload obj)
        {
            Close(true);
        }

        private void OnDestroy()
        {
            UnregisterAll();
        }

        /// <summary>
        /// Unsubscribes while the object stays alive, so after a scene load starts no further
        /// events close the book.
        /// </summary>
        private void HandleSceneLoadStarted()
        {
            UnregisterAll();
        }

        private void HandleTurnStyleUpdated(OnTurnQueueUpdatedPayload a)
        {
            Close(true);
        }

        private void UnregisterAll()
        {
            _spellBook.OnQuickbarUpdated -= HandleQuickbarUpdated;
            _spellBook.OnRequestClose -= HandleRequestClose;
            _clientAdventureFacade.Commands.OnNewRound -= HandleNewRound;
            _sceneLoader.OnSceneLoadStarted -= HandleSceneLoadStarted;
            _clientAdventureFacade.Commands.OnTurnQueueUpdated -= HandleTurnStyleUpdated;
        }
    }
}
