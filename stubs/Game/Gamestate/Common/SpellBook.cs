// Stand-in for the spellbook panel: opened for a commander, it shows a button per spell of the game (usable when the commander can cast it) and hands out spell casts, quickbar changes and close requests.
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

        [InjectOptional] private ISpellsLookup _spells;
        private readonly List<GameObject> _spellButtons = new List<GameObject>();

        public RectTransform GamepadLocation { get; set; }
        public RectTransform GamepadTooltipLocation { get; set; }
        public bool IsOpen { get; private set; }
        public ICommanderState Commander { get; private set; }
        public bool CanCast { get; private set; }

        public void Show(ICommanderState commander, bool isBattle = false, bool canCast = true)
        {
            Commander = commander;
            CanCast = canCast;
            IsOpen = true;
            gameObject.SetActive(true);
            _spellButtons.ForEach(Destroy);
            _spellButtons.Clear();
            foreach (ISpellDefinition spell in _spells?.GetAllSpellDefinitions() ?? new List<ISpellDefinition>())
            {
                var button = new GameObject(spell.NameKey, typeof(RectTransform)).AddComponent<UnityEngine.UI.Button>();
                button.transform.SetParent(transform, false);
                button.interactable = canCast && commander != null && commander.EssenceWallet.CanAffordToCast(spell);
                button.onClick.AddListener(() => CastSpell(spell));
                _spellButtons.Add(button.gameObject);
            }
        }

        public void Close(bool silentClose = false)
        {
            IsOpen = false;
            Commander = null;
        }

        // Picking a spell in the book: cast when the book is open, casting is allowed and the commander has the essence for it.
        public bool CastSpell(ISpellDefinition spell)
        {
            if (!IsOpen || !CanCast || Commander == null || !Commander.EssenceWallet.CanAffordToCast(spell))
            {
                return false;
            }
            OnCastSpell?.Invoke(spell);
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
