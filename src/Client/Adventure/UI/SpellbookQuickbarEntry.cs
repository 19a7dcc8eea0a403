using System;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.Adventure.UI
{
    // One quickbar slot: empty or holding a spell, which may be castable or not.
    public class SpellbookQuickbarEntry : MonoBehaviour, IPointerClickHandler
    {
        public ISpellDefinition Spell { get; private set; }
        public bool CanCast { get; set; }

        public event Action<SpellbookQuickbarEntry> OnClicked;
        public event Action<SpellbookQuickbarEntry> OnChanged;

        public void SetSpell(ISpellDefinition spell)
        {
            Spell = spell;
            CanCast = spell != null;
            OnChanged?.Invoke(this);
        }

        // notify: tell the owner that the slot changed (a drag emptied it); the second flag is
        // the caller's request to animate, which has nothing to show here.
        public void SetEmpty(bool notify, bool animate)
        {
            Spell = null;
            CanCast = false;
            if (notify)
            {
                OnChanged?.Invoke(this);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClicked?.Invoke(this);
        }
    }
}
