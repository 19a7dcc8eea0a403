/*
 * Holds the small adventure HUD behaviours, which Zenject injects with the client facade and HUD
 * signals. Buttons report clicks through callbacks or events, and their owners fill them through
 * their Set methods: the mini menu's actions are chosen per map entity, and the pact button and
 * turn queue entry per team. Several of them subscribe to facade command events in an [Inject]
 * method and unsubscribe in OnDestroy, so they refresh themselves when pacts change or a new turn
 * starts. Two of them move every frame: one eases towards its parent, the other flies a portrait
 * along a curve and then destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Client.Adventure.UI
{
    // Moves towards its parent's position a little each frame while following is on.
    public class SmoothFollowParent : MonoBehaviour
    {
        /// <summary>
        /// Fraction of the remaining gap closed per frame, scaled by frame time. At 10 and a 0.016
        /// s frame the object covers 16% of the distance. At frames of 0.1 s or longer the factor
        /// clamps to 1 and the object lands on the parent.
        /// </summary>
        [SerializeField] private float _followSpeed = 10f;

        public bool DoFollow { get; set; } = true;

        /// <summary>
        /// LateUpdate runs after every Update, so a parent moved in Update this frame is followed
        /// from its new position.
        /// </summary>
        private void LateUpdate()
        {
            // With no parent there is nothing to follow; turning DoFollow off freezes the object
            // where it is.
            if (!DoFollow || transform.parent == null)
            {
                return;
            }

            transform.position = Vector3.Lerp(transform.position, transform.parent.position, Mathf.Clamp01(_followSpeed * Time.deltaTime));
        }

        /// <summary>
        /// Jumps to the parent at once and skips the easing; does nothing when there is no parent.
        /// </summary>
        public void Snap()
        {
            if (transform.parent != null)
            {
                transform.position = transform.parent.position;
            }
        }
    }

    // The button for a non-aggression pact with another team, in that team's row of the player menu: shown for a team outside the local
    // partnership, it keeps or ends the local team's pact towards it, tells both teams' stances in its text and tooltip, and pings the
    // player menu's button when the other team changes its stance towards the local team.
    public class NonAggressionPactButton : MonoBehaviour
    {
        [SerializeField] private UIButton _button;

        [Zenject.Inject] private IClientAdventureFacade _facade;
        [Zenject.Inject] private IHUDActionSignals _hudActionSignals;
        [Zenject.Inject] private ILocalizationHandler _localization;
        [Zenject.Inject] private IPlatformNameManager _platformNameManager;
        [Zenject.Inject] private ITeamColorManifest _teamColorManifest;

        /// <summary>
        /// Stays -1 until SetRemoteTeam is called.
        /// </summary>
        public int RemoteTeamId { get; private set; } = -1;
        public Selectable Selectable => _button != null ? _button.GetSelectable() : null;

        /// <summary>
        /// Read on every use, so it follows the team currently in control rather than the one
        /// present at injection.
        /// </summary>
        private int LocalTeamId => _facade.Teams.LocalTeamInControlId;

        /// <summary>
        /// Zenject calls this after it injects the fields above, so the facade is ready for
        /// subscribing.
        /// </summary>
        [Zenject.Inject]
        private void Initialize()
        {
            _button.OnClicked += HandleClicked;
            _facade.Commands.OnNonAggressionPactChanged += HandlePactChanged;
        }

        private void OnDestroy()
        {
            // Without injection there were no subscriptions, so there is nothing to remove.
            if (_facade != null)
            {
                _button.OnClicked -= HandleClicked;
                _facade.Commands.OnNonAggressionPactChanged -= HandlePactChanged;
            }
        }

        public void SetRemoteTeam(int teamId)
        {
            RemoteTeamId = teamId;
            ITeamState team = _facade.Teams.Get(teamId);
            // Hidden for a missing or dead team and for a partner of the local team. It is still
            // refreshed, so its text is current if it is shown again.
            gameObject.SetActive(team != null && team.IsAlive && !_facade.Teams.IsInPartnership(LocalTeamId, teamId));
            Refresh();
        }

        private void HandleClicked()
        {
            // Toggles only the local team's side; pacts are one-way, so (local, remote) and
            // (remote, local) are looked up separately.
            _facade.Commands.SetNonAggressionPact(LocalTeamId, RemoteTeamId, !_facade.Teams.HasNonAggressionPact(LocalTeamId, RemoteTeamId));
        }

        private void HandlePactChanged(int teamId, int otherTeamId)
        {
            // Only the other team turning its own stance towards the local team pings the player
            // menu; the local team's own clicks do not.
            if (teamId == RemoteTeamId && otherTeamId == LocalTeamId)
            {
                _hudActionSignals.OnNonAggressionPing?.Invoke();
            }
            // A change in either direction of the pair alters what the button shows, so both
            // directions refresh it; pacts between other teams are ignored.
            if ((teamId == RemoteTeamId && otherTeamId == LocalTeamId) || (teamId == LocalTeamId && otherTeamId == RemoteTeamId))
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            ITeamState team = _facade.Teams.Get(RemoteTeamId);
            // A team that no longer exists leaves the last text and details in place.
            if (team == null)
            {
                return;
            }
            // Both directions go into the tooltip details, while the button text below shows only
            // the local team's stance.
            var details = new NonAggressionPactDetails
            {
                LocalTeamIsFriendly = _facade.Teams.HasNonAggressionPact(LocalTeamId, RemoteTeamId),
                RemoteTeamIsFriendly = _facade.Teams.HasNonAggressionPact(RemoteTeamId, LocalTeamId),
                RemoteTeamColor = _teamColorManifest.GetTeamColor(team.Color).Primary,
                RemotePlayerName = _platformNameManager.GetName(team),
            };
            _button.Text = _localization.GetText(details.LocalTeamIsFriendly ? "Adventure/NonAggressionPact/FriendlyStatus" : "Adventure/NonAggressionPact/HostileStatus");
            _button.SetDetails(details);
        }
    }

    // One action button of the map entity mini menu or the commander sheet; a click or a submit (the gamepad's confirm) takes it.
    public class MiniMenuActionButton : MonoBehaviour, IPointerClickHandler, ISubmitHandler
    {
        [SerializeField] private HUDActionType _actionType;
        [SerializeField] private Selectable _selectable;

        public Action<MiniMenuActionButton> OnClicked { get; set; }

        public HUDActionType ActionType => _actionType;
        /// <summary>
        /// Set by the owner through SetAction; the button only carries it.
        /// </summary>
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
            // A missing Selectable counts as interactable; a non-interactable one swallows the
            // click.
            if (_selectable == null || _selectable.interactable)
            {
                OnClicked?.Invoke(this);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Submit takes the same path, so the interactable check also applies to the gamepad's
            // confirm.
            OnPointerClick(null);
        }
    }

    // The actions offered for a map entity: the menu's buttons, those that apply shown for the chosen entity (defence, hiring and
    // razing or occupying for a town of the local team); a click raises the action's HUD signal.
    public class MiniMenuActions : MonoBehaviour
    {
        [SerializeField] private List<MiniMenuActionButton> _buttons = new List<MiniMenuActionButton>();

        [Zenject.Inject] private IClientAdventureFacade _facade;
        [Zenject.Inject] private IHUDActionSignals _actionSignals;

        /// <summary>
        /// The buttons shown for the current entity, in the order of _buttons; rebuilt on every
        /// SetActions call.
        /// </summary>
        private readonly List<MiniMenuActionButton> _activeEntries = new List<MiniMenuActionButton>();

        public event Action<HUDActionType> OnClickedAction;

        public IMapEntity Entity { get; private set; }
        public IReadOnlyList<MiniMenuActionButton> ActiveEntries => _activeEntries;
        public bool IsWaitingForConfirm { get; private set; }

        public void SetActions(IMapEntity entity)
        {
            Entity = entity;
            _activeEntries.Clear();
            // Null slots in the inspector list are skipped.
            foreach (MiniMenuActionButton button in _buttons.Where(button => button != null))
            {
                // Assigned, not added, so calling SetActions again does not stack handlers.
                button.OnClicked = HandleClicked;
                // A null entity hides every button and leaves ActiveEntries empty.
                bool offered = entity != null && IsOffered(button.ActionType, entity);
                button.gameObject.SetActive(offered);
                if (offered)
                {
                    _activeEntries.Add(button);
                }
            }
        }

        private bool IsOffered(HUDActionType actionType, IMapEntity entity)
        {
            // The three town actions need a town owned by the team in control, so a town of
            // another team offers none of them. Every other action type is always offered.
            switch (actionType)
            {
                case HUDActionType.ManageDefence:
                case HUDActionType.PurchaseWielder:
                case HUDActionType.ToggleRazeOccupy:
                    return entity.Category == MapEntityCategory.Town && _facade.MapEntities.GetOwningTeamId(entity.Id) == _facade.Teams.LocalTeamInControlId;
                default:
                    return true;
            }
        }

        // The action's menu opens for the entity while it is still selected; then this menu reports the action and closes.
        private void HandleClicked(MiniMenuActionButton button)
        {
            IsWaitingForConfirm = false;
            IMapEntity entity = Entity;
            // Action types without a case here raise only OnClickedAction and leave the reaction
            // to its listeners.
            switch (button.ActionType)
            {
                case HUDActionType.ManageDefence:
                    _actionSignals.OnManageDefence.SafeInvoke();
                    break;
                case HUDActionType.PurchaseWielder:
                    _actionSignals.OnTogglePurchaseWielder.SafeInvoke();
                    break;
                case HUDActionType.ToggleRazeOccupy:
                    // Razing or occupying acts on a particular town, so the entity is passed; the
                    // other two signals take no argument.
                    _actionSignals.OnToggleRazeOccupy?.Invoke(entity);
                    break;
            }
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

        /// <summary>
        /// Drops the entity reference, so a cleared description holds none.
        /// </summary>
        public void Clear()
        {
            Entity = null;
        }
    }

    // One team of the turn queue HUD: the team's name, and a marker while the team has the turn.
    public class TeamQueueEntryBehaviour : MonoBehaviour, ICancelHandler
    {
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private GameObject _currentTurnMarker;

        [Zenject.Inject] private IClientAdventureFacade _facade;
        [Zenject.Inject] private IPlatformNameManager _platformNameManager;

        public event Action OnSelectionCancel;

        public ITeamState TeamState { get; private set; }

        [Zenject.Inject]
        private void Initialize()
        {
            // A new turn may hand the turn to another team, so the marker is checked again.
            _facade.Commands.OnNewTurn += HandleNewTurn;
        }

        private void OnDestroy()
        {
            if (_facade != null)
            {
                _facade.Commands.OnNewTurn -= HandleNewTurn;
            }
        }

        public void SetTeam(ITeamState teamState)
        {
            TeamState = teamState;
            _nameText.Text = _platformNameManager.GetName(teamState);
            RefreshTurn();
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            RefreshTurn();
        }

        private void RefreshTurn()
        {
            // CurrentTeams can hold several teams, so more than one entry may show the marker.
            // With no team set, the marker stays off.
            _currentTurnMarker.SetActive(TeamState != null && _facade.Teams.CurrentTeams.Any(team => team.Id == TeamState.Id));
        }

        public void OnCancel(BaseEventData eventData)
        {
            // Lets the owning queue react to the gamepad's cancel on this entry.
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
            // The coroutine runs on this object, so destroying or deactivating it earlier stops
            // the flight.
            StartCoroutine(Move(destination, via, curve, duration, delay, targetRotation));
        }

        private IEnumerator Move(Vector3 destination, Vector2 via, AnimationCurve curve, float duration, float delay, Vector3 targetRotation)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            // The start pose is read after the delay, so any movement during the wait is kept.
            Vector3 start = transform.position;
            Vector3 startEuler = transform.eulerAngles;
            // Quadratic Bezier by nested lerps. At t = 0.5 the position is 0.25·start + 0.5·via +
            // 0.25·destination. When via is widened to a Vector3 its z becomes 0.
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                // Without a curve, progress is linear in time.
                float t = curve != null ? curve.Evaluate(time / duration) : time / duration;
                Vector3 a = Vector3.Lerp(start, via, t);
                Vector3 b = Vector3.Lerp(via, destination, t);
                transform.position = Vector3.Lerp(a, b, t);
                transform.rotation = Quaternion.Euler(Vector3.Lerp(startEuler, targetRotation, t));
                yield return null;
            }

            // The last frame stops short of t = 1, so the end point is set before the object
            // removes itself. A duration of zero or less skips the loop and lands there at once.
            transform.position = destination;
            Destroy(gameObject);
        }
    }
}
