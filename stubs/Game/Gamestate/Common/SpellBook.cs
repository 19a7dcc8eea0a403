// Stand-in for the spellbook panel: opened for a commander, it lists the game's spells (in the adventure with the client's spell entries, castable by the commander's essence income; in battle a button per spell, usable when the commander can pay), casts a picked adventure spell through the server, and closes by its button and Escape.
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class SpellBook : MonoBehaviour
    {
        public event Action<int, int[]> OnQuickbarUpdated;
        public event Action<ISpellDefinition> OnCastSpell;
        public event Action OnRequestClose;

        [SerializeField] private SongsOfConquest.Client.UI.SpellbookSpellEntry _entryPrefab;
        [SerializeField] private UnityEngine.UI.Button _closeButton;
        // The book's quickbar, onto which a spell of the book is dragged (by the movable spell), and which keeps the commander's quickbar.
        [SerializeField] private List<SongsOfConquest.Client.Adventure.UI.SpellbookQuickbarEntry> _quickbar = new List<SongsOfConquest.Client.Adventure.UI.SpellbookQuickbarEntry>();
        [SerializeField] private SongsOfConquest.Client.Adventure.UI.SpellbookMovableSpell _movableSpell;

        [InjectOptional] private ISpellsLookup _spells;
        [InjectOptional] private SongsOfConquest.Client.Gamestate.IClientAdventureFacade _adventureFacade;
        [InjectOptional] private SongsOfConquest.Common.GameActions.IHUDActionSignals _hudActionSignals;
        [Inject] private SongsOfConquest.Client.InputManagement.IInputManager _inputManager;
        [Inject] private DiContainer _container;
        private readonly List<GameObject> _spellButtons = new List<GameObject>();
        private bool _isBattle;
        private bool _fillingQuickbar;

        private void Awake()
        {
            _entryPrefab.gameObject.SetActive(false);
            _closeButton.onClick.AddListener(RequestClose);
            _quickbar.ForEach(slot => slot.OnChanged += HandleQuickbarChanged);
        }

        // A quickbar slot shows the name of its spell; one changed by a drop changes the commander's quickbar.
        private void HandleQuickbarChanged(SongsOfConquest.Client.Adventure.UI.SpellbookQuickbarEntry slot)
        {
            slot.GetComponent<TMPro.TMP_Text>().text = slot.Spell?.NameKey;
            if (!_fillingQuickbar)
            {
                SetQuickbar(_quickbar.ConvertAll(entry => entry.Spell == null ? -1 : (int)entry.Spell.Id).ToArray());
            }
        }

        public RectTransform GamepadLocation { get; set; }
        public RectTransform GamepadTooltipLocation { get; set; }
        public bool IsOpen { get; private set; }
        public ICommanderState Commander { get; private set; }
        public bool CanCast { get; private set; }

        public void Show(ICommanderState commander, bool isBattle = false, bool canCast = true)
        {
            _fillingQuickbar = true;
            for (int i = 0; i < _quickbar.Count; i++)
            {
                int spell = commander != null && i < commander.SpellbookQuickbar.Length ? commander.SpellbookQuickbar[i] : -1;
                _quickbar[i].SetEmpty(true, false);
                if (spell >= 0 && _spells != null)
                {
                    _quickbar[i].SetSpell(_spells.GetSpellDefinition(spell));
                }
            }
            _fillingQuickbar = false;
            Commander = commander;
            CanCast = canCast;
            IsOpen = true;
            _isBattle = isBattle;
            gameObject.SetActive(true);
            _spellButtons.ForEach(Destroy);
            _spellButtons.Clear();
            foreach (ISpellDefinition spell in _spells?.GetAllSpellDefinitions() ?? new List<ISpellDefinition>())
            {
                if (!isBattle)
                {
                    // The adventure's entries come first in the book.
                    var entry = _container.InstantiatePrefabForComponent<SongsOfConquest.Client.UI.SpellbookSpellEntry>(_entryPrefab, transform);
                    entry.name = spell.NameKey;
                    entry.transform.SetSiblingIndex(_spellButtons.Count);
                    entry.Setup(spell);
                    entry.RefreshState(commander, true);
                    entry.OnClicked = picked => CastSpell(picked.SpellDefinition);
                    entry.OnBeginDragSpell = _movableSpell.BeginDrag;
                    _spellButtons.Add(entry.gameObject);
                    continue;
                }
                var button = new GameObject(spell.NameKey, typeof(RectTransform)).AddComponent<UnityEngine.UI.Button>();
                button.transform.SetParent(transform, false);
                button.interactable = canCast && commander != null && commander.EssenceWallet.CanAffordToCast(spell);
                button.onClick.AddListener(() => CastSpell(spell));
                _spellButtons.Add(button.gameObject);
            }
            if (!isBattle)
            {
                _inputManager.AddInputCallback(SongsOfConquest.Client.InputManagement.InputLevel.Menu, SongsOfConquest.Client.InputManagement.InputActions.UI.Cancel, RequestClose);
            }
        }

        // Closed in the adventure, the HUD comes back.
        public void Close(bool silentClose = false)
        {
            bool wasOpen = IsOpen;
            IsOpen = false;
            Commander = null;
            _inputManager.Unregister(this);
            if (wasOpen && !_isBattle && !silentClose)
            {
                _hudActionSignals?.OnToggleSpellbook?.SafeInvoke(false);
            }
        }

        // Picking a spell in the book: cast when the book is open, casting is allowed and the commander has the essence for it.
        public bool CastSpell(ISpellDefinition spell)
        {
            if (!IsOpen || !CanCast || Commander == null || !Commander.EssenceWallet.CanAffordToCast(spell))
            {
                return false;
            }
            OnCastSpell?.Invoke(spell);
            // An adventure spell is cast on the map by the server, and the book closes.
            if (!_isBattle && _adventureFacade != null)
            {
                _adventureFacade.Commands.CastAdventureSpell(Commander.Id, spell);
                RequestClose();
            }
            return true;
        }

        public void SetQuickbar(int[] quickbar)
        {
            if (Commander == null)
            {
                return;
            }
            Commander.SpellbookQuickbar = quickbar;
            OnQuickbarUpdated?.Invoke(Commander.Id, quickbar);
        }

        public void RequestClose()
        {
            OnRequestClose?.Invoke();
        }
    }
}
