// Stand-in for the deployment view drawn into the pre-battle image: shows its spawn points ("Spawnpoint(x,y)") and troops ("Troop<id>") as objects on the image, a troop dragged onto a spawn point moves there when the validators allow it, and the placing side's first troop takes the gamepad's focus.
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Deployment
{
    public class InMemoryDeploymentUIControllerFactory : IDeploymentUIControllerFactory
    {
        public IDeploymentUIController Create(RawImage image, DeploymentTeam leftTeam, DeploymentTeam rightTeam, Func<int, bool> troopValidator, Func<int, int, bool> spawnPointValidator)
        {
            return new InMemoryDeploymentUIController(image, troopValidator, spawnPointValidator);
        }
    }

    public class InMemoryDeploymentUIController : IDeploymentUIController
    {
        private readonly RawImage _image;
        private readonly Func<int, bool> _troopValidator;
        private readonly Func<int, int, bool> _spawnPointValidator;
        private readonly Dictionary<int, GameObject> _spawnpoints = new Dictionary<int, GameObject>();
        private readonly Dictionary<int, GameObject> _troops = new Dictionary<int, GameObject>();
        private bool _interactable;

        public InMemoryDeploymentUIController(RawImage image, Func<int, bool> troopValidator, Func<int, int, bool> spawnPointValidator)
        {
            _image = image;
            _troopValidator = troopValidator;
            _spawnPointValidator = spawnPointValidator;
        }

        public Action<int, bool> OnTroopHoverStart { get; set; }
        public Action OnTroopHoverEnd { get; set; }
        public Action<int, int> OnTroopSpawnpointChanged { get; set; }

        // A troop dragged onto a spawn point.
        private void Drop(int troopId, int spawnpointId)
        {
            if (_interactable && _troops.ContainsKey(troopId) && _troopValidator(troopId) && _spawnPointValidator(troopId, spawnpointId))
            {
                _troops[troopId].transform.SetParent(_spawnpoints[spawnpointId].transform);
                OnTroopSpawnpointChanged?.Invoke(troopId, spawnpointId);
            }
        }

        // The pointer reaches the spawn points and troops through their objects on the image, not through a picture of the map.
        public bool Raycast(out int2 point, bool includePucks)
        {
            point = default;
            return false;
        }

        public void Clear()
        {
            ClearTroops();
            foreach (GameObject spawnpoint in _spawnpoints.Values)
            {
                UnityEngine.Object.Destroy(spawnpoint);
            }
            _spawnpoints.Clear();
        }

        // The map's ground is not drawn: only its spawn points and troops stand on the image.
        public void SetMap(MapFormat map)
        {
        }

        public void AddSpawnpoint(int id, BattleSide teamType, int2 point, TroopSpawnPointType type = TroopSpawnPointType.Normal)
        {
            var spawnpoint = new GameObject("Spawnpoint(" + point.x + "," + point.y + ")", typeof(RectTransform));
            spawnpoint.transform.SetParent(_image.transform);
            spawnpoint.AddComponent<DeploymentSpawnpointView>().Dropped = troopId => Drop(troopId, id);
            _spawnpoints[id] = spawnpoint;
        }

        public void AddTroop(int id, BattleSide teamType, int spawnpointId, Color backgroundColor, TroopReference reference, int colorIndex, string text, bool hideDetails, bool isLocked)
        {
            var troop = new GameObject("Troop" + id, typeof(RectTransform));
            troop.transform.SetParent(_spawnpoints[spawnpointId].transform);
            var view = troop.AddComponent<DeploymentTroopView>();
            view.Id = id;
            view.Side = teamType;
            troop.AddComponent<Selectable>().interactable = !isLocked;
            view.Hovered = entered =>
            {
                if (entered)
                {
                    OnTroopHoverStart?.Invoke(id, hideDetails);
                }
                else
                {
                    OnTroopHoverEnd?.Invoke();
                }
            };
            _troops[id] = troop;
        }

        public void ClearTroops()
        {
            foreach (GameObject troop in _troops.Values)
            {
                UnityEngine.Object.Destroy(troop);
            }
            _troops.Clear();
        }

        public void Update(bool canBeInteractedWith) => _interactable = canBeInteractedWith;

        // Troops are moved with the pointer only; the gamepad's focus goes to the active side's first troop, from which the
        // navigation reaches the menu's buttons.
        public void SetupNavigation(BattleSide activeTeam)
        {
            foreach (GameObject troop in _troops.Values)
            {
                if (troop.GetComponent<DeploymentTroopView>().Side == activeTeam)
                {
                    EventSystem.current.SetSelectedGameObject(troop);
                    return;
                }
            }
        }

        public void Dispose() => Clear();
    }

    // A troop's puck on the deployment image: the pointer lifts it off its spawn point and carries it; let go anywhere but on a
    // spawn point that takes it, it goes back. Pointing at it and away is told with true and false.
    public class DeploymentTroopView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public int Id;
        public BattleSide Side;
        public Action<bool> Hovered;
        private Transform _spawnpoint;

        public void OnPointerEnter(PointerEventData eventData) => Hovered?.Invoke(true);

        public void OnPointerExit(PointerEventData eventData) => Hovered?.Invoke(false);

        public void OnBeginDrag(PointerEventData eventData)
        {
            _spawnpoint = transform.parent;
            transform.SetParent(_spawnpoint.parent);
        }

        public void OnDrag(PointerEventData eventData)
        {
            transform.position = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (transform.parent == _spawnpoint.parent)
            {
                transform.SetParent(_spawnpoint);
            }
        }
    }

    // A spawn point on the deployment image, where a dragged troop is let go.
    public class DeploymentSpawnpointView : MonoBehaviour, IDropHandler
    {
        public Action<int> Dropped;

        public void OnDrop(PointerEventData eventData)
        {
            if (eventData.pointerDrag != null && eventData.pointerDrag.TryGetComponent(out DeploymentTroopView troop))
            {
                Dropped?.Invoke(troop.Id);
            }
        }
    }
}
