/*
 * Pushes the level from a map entity's ILevelComponent to every ILevelNode beneath it, including
 * inactive ones. It subscribes to the component's level changes at injection and falls back to
 * level 1 when there is no component. It reapplies the level on unfogging, because updates that
 * arrive while fogged are dropped.
 */
using System;
using System.Runtime.CompilerServices;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
#pragma warning disable CS0618

namespace SongsOfConquest.Client.MapEntities
{
    [ExecuteInEditMode]
    public class LevelController : AbstractMapEntityBehaviourController
    {
        [InjectOptional] protected IMapEntity _mapEntity;
        
        [SerializeField, Range(1, 5)] private int _level = 1;
        private ILevelComponent _levelComponent;
        /// <summary>
        /// -1 marks that no level has been applied yet, so the first unfogged call reaches the
        /// nodes.
        /// </summary>
        protected int _previousLevel = -1;
        
        [Inject]
        public void Initialize()
        {
            HandleInitialize();
        }
        
        protected virtual void HandleInitialize()
        {
            if (_mapEntity != null)
            {
                if (_mapEntity.TryGetComponent<ILevelComponent>(out var component))
                {
                    _levelComponent = component;
                    _levelComponent.OnLevelSet += HandleLevelSet;
                }
            }

            Refresh();
        }

        private void Refresh()
        {
            // The last applied level is passed as the old level; example: with no component, the
            // first call is HandleLevelSet(-1, 1).
            HandleLevelSet(_previousLevel, _levelComponent?.Level ?? 1);
        }

        public void HandleLevelSet(int oldLevel, int newLevel)
        {
            if (FogStatus != FogAffectableStatus.Unfogged || gameObject == null) return;

            _level = newLevel;
            // _level is set before this check, so it holds the requested level even when the nodes
            // are left untouched.
            if (_level == _previousLevel) return;
            _previousLevel = _level;

            var nodes = gameObject.GetComponentsInChildren<ILevelNode>(true);
            foreach (var node in nodes)
                node.SetLevel(oldLevel, newLevel);
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            if (fogStatus == FogAffectableStatus.Unfogged)
            {
                Refresh();
            }
        }

        public override void OnDestroy()
        {
            if (_levelComponent != null)
            {
                _levelComponent.OnLevelSet -= HandleLevelSet;
            }

            base.OnDestroy();
        }
    }
}
