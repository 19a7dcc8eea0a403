/*
 * Shows or hides two banner objects on a map entity, depending on whether the entity holds a
 * stored commander or stored troops. Initialize runs through injection: it subscribes to whichever
 * storage components the entity has, then refreshes once. Each storage event, and each switch to
 * visible fog, triggers another refresh. Refresh does nothing while the entity is not visible, so
 * the banners keep their last state under fog. OnDestroy unsubscribes through the cached component
 * references.
 */
using JetBrains.Annotations;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class FortifiedBannerIndicator : AbstractMapEntityBehaviourController
    {
        [SerializeField] private GameObject _staticBanner;
        [SerializeField] private GameObject _banner;

        [Inject, UsedImplicitly] private IMapEntity _mapEntity;

        /// <summary>
        /// Cached only when present, so OnDestroy unsubscribes from the same instances it
        /// subscribed to.
        /// </summary>
        private ICommanderStorageComponent _commanderStorageComponent;
        private ITroopStorageComponent _troopStorageComponent;

        [Inject, UsedImplicitly]
        public void Initialize()
        {
            if (HasCommanderStorageComponent())
            {
                _commanderStorageComponent = GetCommanderStorageComponent();
                _commanderStorageComponent.OnCommanderChange += GenericUpdateHandler;
            }

            if (HasTroopStorageComponent())
            {
                _troopStorageComponent = GetTroopStorageComponent();
                _troopStorageComponent.OnTroopAdded += GenericUpdateHandler;
                _troopStorageComponent.OnTroopRemoved += GenericUpdateHandler;
            }

            // Activates this object before the first refresh; after that, visibility is driven
            // through the two banner children.
            gameObject.SetActive(true);
            
            Refresh();
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            if (fogStatus == FogAffectableStatus.Visible)
            {
                Refresh();
            }
        }

        public override void OnDestroy()
        {
            if (_commanderStorageComponent != null)
            {
                _commanderStorageComponent.OnCommanderChange -= GenericUpdateHandler;
            }

            if (_troopStorageComponent != null)
            {
                _troopStorageComponent.OnTroopAdded -= GenericUpdateHandler;
                _troopStorageComponent.OnTroopRemoved -= GenericUpdateHandler;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// The id from the storage events is ignored; any change re-evaluates the whole state.
        /// </summary>
        private void GenericUpdateHandler(int id)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Skipped while fogged; HandleFogStatusChanged refreshes again once the entity becomes
            // visible, which picks up changes made in the meantime.
            if (FogStatus != FogAffectableStatus.Visible)
            {
                return;
            }
            
            if (IsFortified())
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void Show()
        {
            _staticBanner.SetActive(true);
            _banner.SetActive(true);
        }

        private void Hide()
        {
            _staticBanner.SetActive(false);
            _banner.SetActive(false);
        }

        private bool IsFortified()
        {
            // Either kind of stored unit counts, and an entity lacking both components is never
            // fortified.
            return HasStoredCommander() || HasStoredTroop();
        }

        private bool HasStoredCommander()
        {
            // Queries the entity on every call instead of using the cached field, returning false
            // when the entity or the component is absent.
            return GetCommanderStorageComponent()?.HasStoredCommander ?? false;
        }

        private bool HasStoredTroop()
        {
            return GetTroopStorageComponent()?.HasStoredTroops ?? false;
        }

        private bool HasCommanderStorageComponent()
        {
            return _mapEntity?.HasComponent<ICommanderStorageComponent>() ?? false;
        }

        private bool HasTroopStorageComponent()
        {
            return _mapEntity?.HasComponent<ITroopStorageComponent>() ?? false;
        }

        private ICommanderStorageComponent GetCommanderStorageComponent()
        {
            return _mapEntity?.GetComponent<ICommanderStorageComponent>();
        }

        private ITroopStorageComponent GetTroopStorageComponent()
        {
            return _mapEntity?.GetComponent<ITroopStorageComponent>();
        }
    }
}
