// Stand-in for the battle scene's presentation pieces: view objects, pools and managers the battle view installer binds; they draw nothing here, but for the effects system, which plays a cast spell's effect.
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Session.Battle.Presentation.Session.Renderer
{
    public class BattleTroopStatusPanel : MonoBehaviour
    {
        public class Pool : MemoryPool<BattleTroopStatusPanel>
        {
        }
    }

    public class BattleDamageIndicator : MonoBehaviour
    {
        public class Pool : MemoryPool<BattleDamageIndicator>
        {
        }
    }

    public class AttackTriggerIndicator : MonoBehaviour
    {
        public class Pool : MemoryPool<AttackTriggerIndicator>
        {
        }
    }

    public class BattleMapEntityViewStatus : MonoBehaviour
    {
        public class Pool : MemoryPool<BattleMapEntityViewStatus>
        {
        }
    }

    public class BattleGamepadTileInfo : MonoBehaviour
    {
    }

    public class ClientBattleColors : ScriptableObject
    {
    }

    // Ground effect key to battle effect, as set in the asset; an unlisted key plays no effect.
    public class GroundSpecialEffectMappings : ScriptableObject, SongsOfConquest.Client.Battle.View.IGroundSpecialEffectMappings
    {
        [System.Serializable]
        public class Entry
        {
            public string Key;
            public BattleSpecialEffectType Effect;
        }

        [SerializeField] private System.Collections.Generic.List<Entry> _entries = new System.Collections.Generic.List<Entry>();

        public BattleSpecialEffectType GetBattleEffect(string groundEffectKey)
        {
            return _entries.Find(e => e.Key == groundEffectKey)?.Effect ?? BattleSpecialEffectType.None;
        }
    }

    public class OutlineUpdater
    {
    }

    // Plays a cast spell's battle effect on the troops it reaches.
    public class BattleEffectsSystem : IInitializable, System.IDisposable
    {
        private readonly global::SongsOfConquest.Client.Battle.IClientBattleFacade _battleFacade;
        private readonly SongsOfConquest.Common.Spells.ISpellsLookup _spellsLookup;
        private readonly SongsOfConquest.Client.View.Effects.ISpecialEffectsManager _effectsManager;
        private readonly SongsOfConquest.Client.Battle.View.IBattleViewManager _viewManager;

        public BattleEffectsSystem(global::SongsOfConquest.Client.Battle.IClientBattleFacade battleFacade, SongsOfConquest.Common.Spells.ISpellsLookup spellsLookup,
            SongsOfConquest.Client.View.Effects.ISpecialEffectsManager effectsManager, SongsOfConquest.Client.Battle.View.IBattleViewManager viewManager)
        {
            _battleFacade = battleFacade;
            _spellsLookup = spellsLookup;
            _effectsManager = effectsManager;
            _viewManager = viewManager;
        }

        public void Initialize() => _battleFacade.Commands.OnSpellCasted += HandleSpellCast;

        public void Dispose() => _battleFacade.Commands.OnSpellCasted -= HandleSpellCast;

        private void HandleSpellCast(SongsOfConquest.Common.Battle.Facade.SpellCastResponse response)
        {
            int effect = _spellsLookup.GetSpellDefinition(response.Identifier).GetTier(response.Tier).BattleSpecialEffect;
            var targets = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(response.TargetsAffected, x => (SongsOfConquest.Client.View.Effects.ISpecialEffectTarget)_viewManager.GetTroopView(x.Id)));
            _effectsManager.Apply((ushort)effect, targets);
        }
    }

    public class BattleDamageNumberManager
    {
    }

    public class BattleMapEntityViewStatusManager
    {
    }
}

namespace SongsOfConquest.Client.Session.Battle.Presentation.Session
{
    public interface IBattleSpellPreviewHandler
    {
    }

    public class BattleSpellPreviewHandler : MonoBehaviour, IBattleSpellPreviewHandler
    {
    }

    public class BattleAttackPreviewHandler : MonoBehaviour, SongsOfConquest.Client.Battle.View.IBattleAttackPreviewHandler
    {
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    public class BattleTroopViewPuppetMaster
    {
    }

    // The battle's grid marks, kept by tile as the adventure's grid provider keeps them.
    public class BattleGridProvider : SongsOfConquest.Client.Adventure.AdventureGridProvider
    {
        public BattleGridProvider(Fennelia.Cartography.ICartographyConverter converter) : base(converter)
        {
        }
    }

    // Outlines troop figures by troop id: a troop's figure carries an outline while the troop is outlined.
    public class TroopHighlightUtility : SongsOfConquest.Client.Battle.ITroopHighlightUtility
    {
        private readonly SongsOfConquest.Client.Battle.View.IBattleViewManager _views;
        private readonly System.Collections.Generic.Dictionary<int, Color> _outlines = new System.Collections.Generic.Dictionary<int, Color>();

        public TroopHighlightUtility(SongsOfConquest.Client.Battle.View.IBattleViewManager views)
        {
            _views = views;
        }

        public System.Collections.Generic.IReadOnlyDictionary<int, Color> Outlines => _outlines;

        public void SetOutline(int troopId, Color outlineColor)
        {
            _outlines[troopId] = outlineColor;
            SetFigureOutlined(troopId, true);
        }

        public void ClearOutlines()
        {
            foreach (int troopId in _outlines.Keys)
            {
                SetFigureOutlined(troopId, false);
            }
            _outlines.Clear();
        }

        private void SetFigureOutlined(int troopId, bool outlined)
        {
            if (_views.GetTroopView(troopId) is Component figure)
            {
                var outline = figure.GetComponent<cakeslice.Outline>() ?? figure.gameObject.AddComponent<cakeslice.Outline>();
                outline.enabled = outlined;
            }
        }
    }

    // Outlines battle map entities by id; the battle here shows no map entity figures, so it keeps the outlined ids.
    public class MapEntityHighlightUtility : SongsOfConquest.Client.Battle.IMapEntityHighlightUtility
    {
        private readonly System.Collections.Generic.Dictionary<int, Color> _outlines = new System.Collections.Generic.Dictionary<int, Color>();

        public System.Collections.Generic.IReadOnlyDictionary<int, Color> Outlines => _outlines;

        public void SetOutline(int mapEntityId, Color outlineColor)
        {
            _outlines[mapEntityId] = outlineColor;
        }

        public void ClearOutlines()
        {
            _outlines.Clear();
        }
    }

    public class BattleParameterAudioReporter
    {
    }
}

namespace SongsOfConquest.Client.Session.Battle.Presentation.State
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Session.Battle.Facade
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Session.Campaign.Facade
{
    internal static class NamespaceMarker
    {
    }
}
