// Stand-in for the game's map entities: entities made of components, blueprints made of component blueprints, and their plain data.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public interface IMapEntity
    {
        int Id { get; }
        int BlueprintId { get; }
        string NameKey { get; }
        MapEntityCategory Category { get; }
        Vector2Int Position { get; }
        bool IsEnabled { get; }
        bool IsVisibleInGame { get; }
        bool IsActive();
        bool CanHover();
        int GetLevel();
        bool GetIsPillaged();
        bool GetIsConstructing();
        int GetBuildingBeingConstructed();
        bool DidVisit(int commanderId);
        bool TryGetCustomNameKey(out string key);
        Details.IDetails GetDidVisitDetails(int commanderId);
        Details.IDetails GetPreVisitDetails(int commanderId, bool hasEnemyNeighbours, Gamestate.Facade.ScoutingDetailLevel scoutingLevel, string scoutingReason, bool canInteract);
        T GetComponent<T>() where T : class;
        bool TryGetComponent<T>(out T component) where T : class;
        bool HasComponent<T>() where T : class;
        T GetComponentData<T>() where T : class;
        bool TryGetComponentData<T>(out T data) where T : class;
        T GetComponentOverridableData<T>() where T : class;
    }

    // A map entity: components (runtime interfaces) and component data (overridable data) kept in lists.
    public class MapEntity : IMapEntity
    {
        private readonly List<object> _components = new List<object>();
        private readonly List<object> _data = new List<object>();
        private readonly HashSet<int> _visitors = new HashSet<int>();

        public MapEntity(int id, IMapEntityBlueprint blueprint, Vector2Int position)
        {
            Id = id;
            Blueprint = blueprint;
            Position = position;
        }

        public int Id { get; }
        public IMapEntityBlueprint Blueprint { get; }
        public int BlueprintId => Blueprint.Id;
        public string NameKey => Blueprint.NameKey;
        public MapEntityCategory Category => Blueprint.Category;
        public Vector2Int Position { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsVisibleInGame { get; set; } = true;
        public bool IsPillaged { get; set; }
        public int BuildingBeingConstructed { get; set; } = -1;
        public string CustomNameKey { get; set; }

        public void AddComponent(object component)
        {
            _components.Add(component);
        }

        public void AddComponentData(object data)
        {
            _data.Add(data);
        }

        public void AddVisit(int commanderId)
        {
            _visitors.Add(commanderId);
        }

        public bool IsActive()
        {
            return IsEnabled;
        }

        public bool CanHover()
        {
            return IsEnabled && IsVisibleInGame;
        }

        public int GetLevel()
        {
            return TryGetComponent(out ILevelComponent level) ? level.Level : 1;
        }

        public bool GetIsPillaged()
        {
            return IsPillaged;
        }

        public bool GetIsConstructing()
        {
            return BuildingBeingConstructed >= 0;
        }

        public int GetBuildingBeingConstructed()
        {
            return BuildingBeingConstructed;
        }

        public bool DidVisit(int commanderId)
        {
            return _visitors.Contains(commanderId);
        }

        public bool TryGetCustomNameKey(out string key)
        {
            key = CustomNameKey;
            return !string.IsNullOrEmpty(key);
        }

        public Details.IDetails GetDidVisitDetails(int commanderId)
        {
            return new Details.PlainTextDetails { TitleKey = NameKey, TextKey = DidVisit(commanderId) ? NameKey + "/Visited" : null };
        }

        public Details.IDetails GetPreVisitDetails(int commanderId, bool hasEnemyNeighbours, Gamestate.Facade.ScoutingDetailLevel scoutingLevel, string scoutingReason, bool canInteract)
        {
            return new Details.PlainTextDetails { TitleKey = NameKey, TextKey = Blueprint.DescriptionKey };
        }

        public T GetComponent<T>() where T : class
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponent<T>(out T component) where T : class
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool HasComponent<T>() where T : class
        {
            return GetComponent<T>() != null;
        }

        public T GetComponentData<T>() where T : class
        {
            return _data.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponentData<T>(out T data) where T : class
        {
            data = GetComponentData<T>();
            return data != null;
        }

        public T GetComponentOverridableData<T>() where T : class
        {
            return GetComponentData<T>();
        }
    }

    public interface IMapEntityBlueprint
    {
        ushort Id { get; }
        string NameKey { get; }
        string DescriptionKey { get; }
        MapEntityCategory Category { get; }
        Sprite Portrait { get; }
        Vector2 PortraitPivot { get; }
        bool ShowDescriptionInMinimenu { get; }
        Sprite GetPortrait(int level);
        T GetComponentBlueprint<T>() where T : class;
        bool TryGetComponentBlueprint<T>(out T component) where T : class;
        bool HasComponentBlueprint<T>() where T : class;
        TData TryCreateOverridableData<TComponent, TData>() where TComponent : class where TData : class, new();
    }

    // A blueprint: the definition a map entity is made from, with its component blueprints.
    public class MapEntityBlueprint : IMapEntityBlueprint
    {
        private readonly List<object> _components = new List<object>();

        public MapEntityBlueprint(ushort id, string nameKey, MapEntityCategory category)
        {
            Id = id;
            NameKey = nameKey;
            Category = category;
        }

        public ushort Id { get; }
        public string NameKey { get; }
        public string DescriptionKey { get; set; }
        public MapEntityCategory Category { get; }
        public Sprite Portrait { get; set; }
        public Vector2 PortraitPivot { get; set; } = new Vector2(0.5f, 0.5f);
        public bool ShowDescriptionInMinimenu { get; set; }
        public List<Sprite> LevelPortraits { get; } = new List<Sprite>();

        public void AddComponentBlueprint(object component)
        {
            _components.Add(component);
        }

        public Sprite GetPortrait(int level)
        {
            int index = level - 1;
            return index >= 0 && index < LevelPortraits.Count ? LevelPortraits[index] : Portrait;
        }

        public T GetComponentBlueprint<T>() where T : class
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponentBlueprint<T>(out T component) where T : class
        {
            component = GetComponentBlueprint<T>();
            return component != null;
        }

        public bool HasComponentBlueprint<T>() where T : class
        {
            return GetComponentBlueprint<T>() != null;
        }

        // New overridable data for that component, or null when the blueprint lacks the component.
        public TData TryCreateOverridableData<TComponent, TData>() where TComponent : class where TData : class, new()
        {
            return HasComponentBlueprint<TComponent>() ? new TData() : null;
        }
    }

    public interface IMapEntityManifest
    {
        List<IMapEntityBlueprint> GetAllBlueprints(MapEntityCategory category);
    }

    // The blueprints known to the game: empty until something adds to it.
    public class MapEntityManifest : ScriptableObject, IMapEntityManifest
    {
        private readonly List<IMapEntityBlueprint> _blueprints = new List<IMapEntityBlueprint>();

        public void Add(IMapEntityBlueprint blueprint)
        {
            _blueprints.Add(blueprint);
        }

        public List<IMapEntityBlueprint> GetAllBlueprints(MapEntityCategory category)
        {
            return _blueprints.Where(x => x.Category == category).ToList();
        }

        public IEnumerable<IMapEntityBlueprint> All => _blueprints;

        public MapEntityCategory[] GetAllValidCategories(Fennelia.GameConfig.IGameConfig config, Fennelia.Utilities.ContentProfileType profile)
        {
            return _blueprints.Select(x => x.Category).Distinct().ToArray();
        }
    }

    public interface ILevelComponent
    {
        int Level { get; }
        int MaxLevel { get; }
        event Action<int, int> OnLevelSet;
    }

    // An entity's runtime level: SetLevel keeps the new level and announces it with the old one.
    public class EntityLevel : ILevelComponent
    {
        public int Level { get; private set; } = 1;
        public int MaxLevel { get; set; } = 1;
        public event Action<int, int> OnLevelSet;

        public void SetLevel(int level)
        {
            int old = Level;
            Level = level;
            OnLevelSet?.Invoke(old, level);
        }
    }

    public class HealthChangePayload
    {
        public float ResultingHealthPercent;
    }

    // Marks a map entity that troops can attack in battle.
    public interface IBattleAttackableComponent
    {
    }

    public interface IHealthComponent
    {
        int HealthLeft { get; }
        Gamestate.StatValue MaxHealth { get; }
        event Action<HealthChangePayload> OnHealthChanged;
    }

    // A battle map entity that troops wear down, such as a town's gate: its health drops with each hit.
    public class BattleDestructibleComponent : IHealthComponent, IBattleAttackableComponent
    {
        public BattleDestructibleComponent(int maxHealth)
        {
            MaxHealth = new Gamestate.StatValue(maxHealth);
            HealthLeft = maxHealth;
        }

        public int HealthLeft { get; private set; }
        public Gamestate.StatValue MaxHealth { get; }
        public event Action<HealthChangePayload> OnHealthChanged;

        public void Damage(int damage)
        {
            HealthLeft = Math.Max(0, HealthLeft - damage);
            OnHealthChanged?.Invoke(new HealthChangePayload { ResultingHealthPercent = (float)HealthLeft / MaxHealth.GetValue() });
        }
    }

    public interface IViewComponent
    {
        ViewComponent.ViewType Type { get; }
        event Action<ViewComponent.ViewType> OnTypeSet;
    }

    // Component blueprint of an entity's look: prefabs and sound keys.
    [Serializable]
    public class ViewComponent
    {
        public enum ViewType
        {
            Default,
            HeroScene,
        }

        public GameObject _defaultPrefab;
        public GameObject _editorPrefab;
        public string AmbienceSoundKey;
        public string LevelStateSoundKey;
        public bool SpecificUpgradeSound;
        public string SpecificUpgradeSoundKey;
    }

    [Serializable]
    public class LocationComponent
    {
        public List<Vector2Int> LocalBlockingPoints = new List<Vector2Int>();
    }

    [Serializable]
    public class LocationComponentOverridableData
    {
        public Vector2Int[] LocalBlockingPoints = new Vector2Int[0];
    }

    public interface ILevelEditorInjectable
    {
    }

    public interface ILevelEditorMapEntity
    {
        IMapEntityBlueprint Blueprint { get; }
        MapEntityFormat Format { get; }
        Vector2Int Position { get; }
        Action OnEntityChanged { get; set; }
        Vector2Int[] GetLocalBlockingPoints();
    }
}

namespace SongsOfConquest
{
    public interface ILocationComponent
    {
        Vector2Int[] LocalBlockingPoints { get; }
        bool TryCalculateCenterPoint(out Vector2Int center);
    }
}
