/*
 * Registers every codex provider and the codex menu in the Zenject container, with each provider's
 * serialized settings instance visible only to that provider through WhenInjectedInto. Each
 * provider is bound as a single instance under all of its interfaces, which is how CodexMenu finds
 * them all with ResolveAll<ICodexProvider>. The building and research providers also receive the
 * serialized manifests as extra constructor arguments. CodexMenu is bound last and created
 * eagerly, so Zenject calls its Initialize and Dispose.
 */
using SongsOfConquest.Client.Menu.Artifacts;
using SongsOfConquest.Client.Menu.Buildings;
using SongsOfConquest.Client.Menu.Research;
using SongsOfConquest.Client.Menu.Skills;
using SongsOfConquest.Client.Menu.Spells;
using SongsOfConquest.Client.Menu.Units;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class CodexMenuInstaller: MonoInstaller<CodexMenuInstaller>
    {
        /// <summary>
        /// Filled in the inspector and given only to CodexMenu.
        /// </summary>
        [SerializeField] private CodexMenu.Settings _settings = new();
        
        [SerializeField] private TutorialCodexProvider.Settings _tutorialSettings = new();
        [SerializeField] private WielderCodexProvider.Settings _wielderSettings = new();
        [SerializeField] private SkillCodexProvider.Settings _skillSettings = new();
        [SerializeField] private ArtifactCodexProvider.Settings _artifactSettings = new();
        [SerializeField] private UnitCodexProvider.Settings _unitSettings = new();
        [SerializeField] private SpellCodexProvider.Settings _spellSettings = new();
        [SerializeField] private BuildingCodexProvider.Settings _buildingSettings = new();
        [SerializeField] private ResearchCodexProvider.Settings _researchSettings = new();
        
        [SerializeField] private MapEntityManifest _adventureMapEntityManifest;
        [SerializeField] private ResearchManifest _researchManifest;
        
        /// <summary>
        /// Every settings binding is restricted to one consumer, so the several Settings types
        /// cannot leak into each other's constructors.
        /// </summary>
        public override void InstallBindings()
        {
            Container
                .BindInstance(_tutorialSettings)
                .AsSingle()
                .WhenInjectedInto<TutorialCodexProvider>();
            Container
                .BindInterfacesTo<TutorialCodexProvider>()
                .AsSingle();
            
            Container
                .BindInstance(_wielderSettings)
                .AsSingle()
                .WhenInjectedInto<WielderCodexProvider>();
            Container
                .BindInterfacesTo<WielderCodexProvider>()
                .AsSingle();
            
            Container
                .BindInstance(_unitSettings)
                .AsSingle()
                .WhenInjectedInto<UnitCodexProvider>();
            Container
                .BindInterfacesTo<UnitCodexProvider>()
                .AsSingle();
            
            Container
                .BindInstance(_skillSettings)
                .AsSingle()
                .WhenInjectedInto<SkillCodexProvider>();
            Container
                .BindInterfacesTo<SkillCodexProvider>()
                .AsSingle();
            
            Container
                .BindInstance(_artifactSettings)
                .AsSingle()
                .WhenInjectedInto<ArtifactCodexProvider>();
            Container
                .BindInterfacesTo<ArtifactCodexProvider>()
                .AsSingle();
            
            Container
                .BindInstance(_spellSettings)
                .AsSingle()
                .WhenInjectedInto<SpellCodexProvider>();
            Container
                .BindInterfacesTo<SpellCodexProvider>()
                .AsSingle();
            
            Container
                .BindInstance(_buildingSettings)
                .AsSingle()
                .WhenInjectedInto<BuildingCodexProvider>();
            // The building provider gets both the map entity manifest and the research manifest,
            // in that order.
            Container
                .BindInterfacesTo<BuildingCodexProvider>()
                .AsSingle()
                .WithArguments(_adventureMapEntityManifest, _researchManifest);
            
            Container
                .BindInstance(_researchSettings)
                .AsSingle()
                .WhenInjectedInto<ResearchCodexProvider>();
            // The research provider gets only the map entity manifest.
            Container
                .BindInterfacesTo<ResearchCodexProvider>()
                .AsSingle()
                .WithArguments(_adventureMapEntityManifest);

            Container
                .BindInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<CodexMenu>();
            // NonLazy creates the menu when the container starts rather than on first request, so
            // Initialize hides the window up front; AndSelf also allows the concrete type to be
            // resolved.
            Container
                .BindInterfacesAndSelfTo<CodexMenu>()
                .AsSingle()
                .NonLazy();
        }
    }
}
