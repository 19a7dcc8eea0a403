/*
 * Mirrors whether a map object is broken onto every active IIsBrokenNode beneath it. In play the
 * state comes from the entity's IIsBrokenComponent and is reapplied when that component changes or
 * the object becomes unfogged. In the level editor it is read from overridable data built from the
 * blueprint's IsBrokenComponent and repopulated from the entity's format on each edit. SetIsBroken
 * drops updates while fogged or unchanged and posts the configured sound on each real change.
 */
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.LevelEditor;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    [ExecuteInEditMode]
    public class IsBrokenController : AbstractMapEntityBehaviourController, ILevelEditorInjectable
    {
        [FormerlySerializedAs("_isIsBroken")]
        [SerializeField] private bool _isBroken;
        [SerializeField, Tooltip("The sound this should make when the object becomes broken")]
        private string _onBecomeIsBrokenSoundKey;
        [SerializeField, Tooltip("The sound this should make when the object becomes non broken")]
        private string _onBecomeNonIsBrokenSoundKey;

        /// <summary>
        /// Null until the first applied state, so the first unfogged call always reaches the nodes.
        /// </summary>
        private bool? _previousIsBroken;

        [InjectOptional] private IMapEntity _entity;
        [InjectOptional] private ILevelEditorMapEntity _editorEntity;
        [Inject] private IObjectSerializer _objectSerializer;
        [Inject] private Fennelia.Sound.ISoundManager _soundManager;
        
        private IsBrokenComponentOverridableData _overridableData;

        [Inject]
        public void Initialize()
        {
            if (_entity != null)
            {
                if (_entity.TryGetComponent<IIsBrokenComponent>(out var component))
                {
                    component.OnChanged += () => HandleRuntimeEntityChanged(true, shouldPostSoundEvent:true);
                    // The initial application posts no sound and plays no animation.
                    HandleRuntimeEntityChanged(false, shouldPostSoundEvent:false);
                }
            }

            if (_editorEntity != null)
            {
                if (_editorEntity.Blueprint.TryGetComponentBlueprint<IsBrokenComponent>(out var component))
                {
                    // Stays null when the blueprint has no IsBrokenComponent.
                    _overridableData = component.CreateOverridableData() as IsBrokenComponentOverridableData;
                }
                
                _editorEntity.OnEntityChanged += () => HandleEditorEntityChanged(true, shouldPostSoundEvent:true);
                HandleEditorEntityChanged(false, shouldPostSoundEvent:false);
            }
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            if (fogStatus == FogAffectableStatus.Unfogged)
            {
                HandleRuntimeEntityChanged(true, shouldPostSoundEvent:true);
            }
        }

        public override void OnDestroy()
        {
            if (_entity != null && _entity.TryGetComponent<IIsBrokenComponent>(out var component))
            {
                // The handlers are lambdas that cannot be removed by reference, so the delegates
                // are cleared outright, which drops every subscriber, not only this one.
                component.OnChanged = null;
            }

            if (_editorEntity != null)
            {
                _editorEntity.OnEntityChanged = null;
            }

            base.OnDestroy();
        }

        private void HandleEditorEntityChanged(bool animate, bool shouldPostSoundEvent)
        {
            // Overwrites the overridable data from the entity's serialized format before IsBroken
            // is read from it.
            _editorEntity.Format.PopulateOverridableData(_objectSerializer, _overridableData);
            SetIsBroken(_overridableData.IsBroken, animate, shouldPostSoundEvent);
        }

        private void HandleRuntimeEntityChanged(bool animate, bool shouldPostSoundEvent)
        {
            // Defaults to not broken when the entity has no IIsBrokenComponent.
            var isBroken = false;

            if (_entity.TryGetComponent<IIsBrokenComponent>(out var component))
            {
                isBroken = component.IsBroken;
            }

            SetIsBroken(isBroken, animate, shouldPostSoundEvent);
        }

        private void SetIsBroken(bool isBroken, bool animate, bool shouldPostSoundEvent)
        {
            if (FogStatus != FogAffectableStatus.Unfogged) return;
            // Example: after true has been applied, a second true returns here with no sound and
            // no node update.
            if (_previousIsBroken.HasValue && isBroken == _previousIsBroken) return;

            _isBroken = isBroken;
            _previousIsBroken = _isBroken;

            if (_soundManager != null && shouldPostSoundEvent)
            {
                if (_isBroken)
                {
                    if (!string.IsNullOrEmpty(_onBecomeIsBrokenSoundKey))
                    {
                        _soundManager.PostEvent(_onBecomeIsBrokenSoundKey, gameObject);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(_onBecomeNonIsBrokenSoundKey))
                    {
                        _soundManager.PostEvent(_onBecomeNonIsBrokenSoundKey, gameObject);
                    }
                }
            }

            // Only nodes on active objects are found; IsBrokenNode toggles its children rather
            // than itself, so it stays reachable.
            var nodes = gameObject.GetComponentsInChildren<IIsBrokenNode>();
            foreach (var node in nodes)
                node.SetIsBroken(isBroken, animate);
        }
    }
}
