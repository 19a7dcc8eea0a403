using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure.UI
{
    // Moves towards its parent's position a little each frame while following is on.
    public class SmoothFollowParent : MonoBehaviour
    {
        [SerializeField] private float _followSpeed = 10f;

        public bool DoFollow { get; set; } = true;

        private void LateUpdate()
        {
            if (!DoFollow || transform.parent == null)
            {
                return;
            }

            transform.position = Vector3.Lerp(transform.position, transform.parent.position, Mathf.Clamp01(_followSpeed * Time.deltaTime));
        }

        public void Snap()
        {
            if (transform.parent != null)
            {
                transform.position = transform.parent.position;
            }
        }
    }

    // The button for a non-aggression pact with another team.
    public class NonAggressionPactButton : MonoBehaviour
    {
        [SerializeField] private UIButton _button;

        public int RemoteTeamId { get; private set; } = -1;
        public Selectable Selectable => _button != null ? _button.GetSelectable() : null;

        public void SetRemoteTeam(int teamId)
        {
            RemoteTeamId = teamId;
        }
    }

    // One action button of the map entity mini menu or the commander sheet.
    public class MiniMenuActionButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private HUDActionType _actionType;
        [SerializeField] private Selectable _selectable;

        public Action<MiniMenuActionButton> OnClicked { get; set; }

        public HUDActionType ActionType => _actionType;
        public IGameAction GameAction { get; private set; }

        public void SetAction(IGameAction action)
        {
            GameAction = action;
        }

        public Selectable GetSelectable()
        {
            return _selectable;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_selectable == null || _selectable.interactable)
            {
                OnClicked?.Invoke(this);
            }
        }
    }

    // The actions offered for a map entity: the menu's buttons, shown for the chosen entity.
    public class MiniMenuActions : MonoBehaviour
    {
        [SerializeField] private List<MiniMenuActionButton> _buttons = new List<MiniMenuActionButton>();

        private readonly List<MiniMenuActionButton> _activeEntries = new List<MiniMenuActionButton>();

        public event Action<HUDActionType> OnClickedAction;

        public IMapEntity Entity { get; private set; }
        public IReadOnlyList<MiniMenuActionButton> ActiveEntries => _activeEntries;
        public bool IsWaitingForConfirm { get; private set; }

        public void SetActions(IMapEntity entity)
        {
            Entity = entity;
            _activeEntries.Clear();
            foreach (MiniMenuActionButton button in _buttons.Where(button => button != null))
            {
                button.OnClicked = HandleClicked;
                button.gameObject.SetActive(entity != null);
                if (entity != null)
                {
                    _activeEntries.Add(button);
                }
            }
        }

        private void HandleClicked(MiniMenuActionButton button)
        {
            IsWaitingForConfirm = false;
            OnClickedAction?.Invoke(button.ActionType);
        }
    }

    // The description part of the map entity mini menu.
    public class MiniMenuDescription : MonoBehaviour
    {
        public IMapEntity Entity { get; private set; }

        public void SetDetails(IMapEntity entity)
        {
            Entity = entity;
        }

        public void Clear()
        {
            Entity = null;
        }
    }

    // One team of the turn queue HUD.
    public class TeamQueueEntryBehaviour : MonoBehaviour, ICancelHandler
    {
        public event Action OnSelectionCancel;

        public ITeamState TeamState { get; private set; }

        public void SetTeam(ITeamState teamState)
        {
            TeamState = teamState;
        }

        public void OnCancel(BaseEventData eventData)
        {
            OnSelectionCancel?.Invoke();
        }
    }

    // A portrait that flies from a wielder list entry to a destination along a curve, then goes away.
    public class WielderListHUDMovableEntry : MonoBehaviour
    {
        [SerializeField] private Image _portrait;

        public void SetPortraitSprite(Sprite sprite)
        {
            if (_portrait != null)
            {
                _portrait.sprite = sprite;
            }
        }

        public void PerformDestroyableMovementToPosition(Vector3 destination, Vector2 via, AnimationCurve curve, float duration, float delay,
            Vector3 targetRotation)
        {
            StartCoroutine(Move(destination, via, curve, duration, delay, targetRotation));
        }

        private IEnumerator Move(Vector3 destination, Vector2 via, AnimationCurve curve, float duration, float delay, Vector3 targetRotation)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            Vector3 start = transform.position;
            Vector3 startEuler = transform.eulerAngles;
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                float t = curve != null ? curve.Evaluate(time / duration) : time / duration;
                Vector3 a = Vector3.Lerp(start, via, t);
                Vector3 b = Vector3.Lerp(via, destination, t);
                transform.position = Vector3.Lerp(a, b, t);
                transform.rotation = Quaternion.Euler(Vector3.Lerp(startEuler, targetRotation, t));
                yield return null;
            }

            transform.position = destination;
            Destroy(gameObject);
        }
    }
}
