// Stand-in for the battle scene's presentation pieces: view objects, pools and managers the battle view installer binds; they draw nothing here.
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

    public class BattleEffectsSystem
    {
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

    public class BattleGridProvider
    {
    }

    public class TroopHighlightUtility
    {
    }

    public class MapEntityHighlightUtility
    {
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
