/*
 * Shows or hides the child ResearchNode objects of a map entity based on research, and works in
 * two modes depending on which optional injections are present. In the level editor, visibility
 * follows the HasResearch flag of the blueprint's overridable dwelling data, and it is refreshed
 * on every entity change. At runtime, each node is shown when the entity's troop dwelling has a
 * research override, or when the owning team has the node's required research. Nodes are collected
 * once by whichever of Awake or Initialize runs first, and they start hidden. Runtime updates wait
 * while the entity is fogged, and the subscriptions made in Initialize are removed in OnDestroy.
 */
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.LevelEditor;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class ResearchController: AbstractMapEntityBehaviourController, ILevelEditorInjectable
    {
        //========================================
        // Private Properties
        //========================================
        [Inject] private IObjectSerializer _objectSerializer;
        [InjectOptional] private ILevelEditorMapEntity _editorEntity;
        /// <summary>
        /// Null until TryInitializeEditor creates it. HandleEditorChange refills this same instance
        /// from the entity's format, and UpdateEditorResearch does nothing while it is null.
        /// </summary>
        private DwellingBasedOnFactionComponentOverridableData _editorData;

        [InjectOptional] protected IMapEntity _runtimeEntity;
        [InjectOptional] protected IClientAdventureFacade _adventureFacade;

        private ResearchNode[] _nodes;

        //========================================
        // MonoBehaviour Callbacks
        //========================================
        private void Awake()
        {
            // Injection may call Initialize before Awake, so whichever runs first gathers the
            // nodes and the other skips.
            if (_nodes != null)
            {
                return;
            }

            // The true argument includes inactive children, so nodes that start hidden are still
            // found.
            _nodes = GetComponentsInChildren<ResearchNode>(true);
            SetAll(false);
        }

        //========================================
        // Dependency Injection
        //========================================
        [Inject]
        public void Initialize()
        {
            if (_nodes == null)
            {
                _nodes = GetComponentsInChildren<ResearchNode>(true);
                SetAll(false);
            }

            TryInitializeEditor();
            TryInitializeRuntime();
        }

        //========================================
        // AbstractMapEntityBehaviourController Overrides
        //========================================
        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            // Only a change to Visible triggers a refresh; becoming hidden leaves the nodes as
            // they were.
            if (fogStatus == FogAffectableStatus.Visible)
            {
                UpdateRuntimeResearch();
            }
        }

        public override void OnDestroy()
        {
            // Each dispose checks its own injection, so an editor-only or runtime-only instance
            // removes only the handler it added.
            TryDisposeEditor();
            TryDisposeRuntime();

            base.OnDestroy();
        }

        //========================================
        // Public Methods
        //========================================
        public void SetAll(bool visible)
        {
            if (_nodes == null || _nodes.Length == 0)
            {
                return;
            }

            for (int i = 0; i < _nodes.Length; i++)
            {
                _nodes[i].SetVisible(visible);
            }
        }

        //========================================
        // Editor Methods
        //========================================
        private void TryInitializeEditor()
        {
            if (_editorEntity == null)
            {
                return;
            }

            _editorData = _editorEntity.Blueprint.TryCreateOverridableData<DwellingBasedOnFactionComponent, DwellingBasedOnFactionComponentOverridableData>();

            _editorEntity.OnEntityChanged += HandleEditorChange;

            UpdateEditorResearch();
        }

        private void HandleEditorChange()
        {
            _editorEntity.Format.PopulateOverridableData(_objectSerializer, _editorData);

            UpdateEditorResearch();
        }

        private void UpdateEditorResearch()
        {
            if (_editorData == null)
            {
                return;
            }

            SetAll(_editorData.HasResearch);
        }

        private void TryDisposeEditor()
        {
            if (_editorEntity == null)
            {
                return;
            }

            _editorEntity.OnEntityChanged -= HandleEditorChange;
        }

        //========================================
        // Runtime Methods
        //========================================
        private void TryInitializeRuntime()
        {
            if (_adventureFacade == null)
            {
                return;
            }

            _adventureFacade.Commands.OnResearchStateChanged += HandleRuntimeChange;

            UpdateRuntimeResearch();
        }

        /// <summary>
        /// Returns -1 when there is no runtime entity; HandleRuntimeChange compares this value
        /// against the research owner.
        /// </summary>
        private int runtimeOwningTeam => _runtimeEntity == null ? -1 : _adventureFacade.MapEntities.GetOwningTeamId(_runtimeEntity.Id);

        private void HandleRuntimeChange(int researchId, bool isEnabled)
        {
            // Research changes for other teams are ignored. A change for the owning team rechecks
            // every node rather than reading isEnabled.
            if (_adventureFacade.Research.Get(researchId).OwnerId != runtimeOwningTeam)
            {
                return;
            }

            UpdateRuntimeResearch();
        }

        private bool GetHasRuntimeOverride()
        {
            // True only when the entity has a troop dwelling component with HasResearchOverride
            // set. In that case every node shows regardless of research.
            return _runtimeEntity != null && _runtimeEntity.TryGetComponent<ITroopDwellingComponent>(out var troopDwelingComponent) && troopDwelingComponent.HasResearchOverride;
        }

        private void UpdateRuntimeResearch()
        {
            // While fogged, research changes are not applied. HandleFogStatusChanged calls this
            // again once the status becomes Visible, so those changes catch up then.
            if (FogStatus != FogAffectableStatus.Visible)
            {
                return;
            }

            if (_nodes == null || _nodes.Length == 0 || _runtimeEntity == null)
            {
                return;
            }

            var owningTeam = runtimeOwningTeam;
            var hasRuntimeOverride = GetHasRuntimeOverride();
            for (int i = 0; i < _nodes.Length; i++)
            {
                var node = _nodes[i];

                // With an override, every node is visible. Without one, a node shows only if
                // HasResearch reports its requiredResearch as met for the owning team and this
                // entity.
                var researchMet = (hasRuntimeOverride || _adventureFacade.Research.HasResearch(node.requiredResearch, owningTeam, _runtimeEntity.Id, false));
                node.SetVisible(researchMet);
            }
        }

        private void TryDisposeRuntime()
        {
            if (_adventureFacade == null)
            {
                return;
            }

            _adventureFacade.Commands.OnResearchStateChanged -= HandleRuntimeChange;
        }
    }
}
