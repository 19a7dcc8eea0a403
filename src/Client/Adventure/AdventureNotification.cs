/*
 * Shows adventure notifications as pooled popups, either a text popup at a screen position or a
 * popup with a title and lines. Every public Show method localizes its key and hands off to
 * ShowSimple or ShowIcon. Those record the text in History, spawn a popup from its pool, and queue
 * it with a hide time of now plus Settings.Duration. Tick, run each frame, returns every popup
 * whose time has passed to its own pool. The facade and converter are optional: without them
 * commander names fall back to the id, and commander positions fall back to the screen origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    // A text popup of the adventure notifications.
    public class SimpleNotification : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// May be unset; Show checks for null before writing text.
        /// </summary>
        [SerializeField] private UITextMesh _text;

        public string Text { get; private set; }
        public Vector3 ScreenPosition { get; private set; }

        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public void Show(string text, Vector3 screenPosition)
        {
            Text = text;
            ScreenPosition = screenPosition;
            transform.position = screenPosition;
            if (_text != null)
            {
                _text.Text = text;
            }
        }
    }

    // A popup with a heading and lines (rewards, penalties, claims).
    public class IconNotification : MonoBehaviour, IPoolable
    {
        [SerializeField] private UITextMesh _title;
        [SerializeField] private UITextMesh _text;

        public string Title { get; private set; }
        public IReadOnlyList<string> Lines { get; private set; } = Array.Empty<string>();

        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public void Show(string title, IEnumerable<string> lines)
        {
            Title = title;
            // The lines are copied into a list, so a lazy sequence is read only once.
            Lines = lines.ToList();
            if (_title != null)
            {
                _title.Text = title;
            }

            if (_text != null)
            {
                // All lines go into one text field, joined by newlines.
                _text.Text = string.Join("\n", Lines);
            }
        }
    }

    // Shows the adventure's notifications: each one is a pooled popup that goes away after the
    // duration in the settings. Every notification shown is kept in History as its text.
    public class AdventureNotification : IAdventureNotification, ITickable
    {
        [Serializable]
        public class Settings
        {
            public float Duration = 3f;
        }

        private readonly Settings _settings;
        private readonly IUIPool<SimpleNotification> _simplePool;
        private readonly IUIPool<IconNotification> _iconPool;
        private readonly ILocalizationHandler _localization;
        private readonly IClientAdventureFacade _facade;
        private readonly ITime _time;
        private readonly Fennelia.Cartography.ICartographyConverter _converter;
        /// <summary>
        /// Each shown popup with the game time at which it should hide. It is typed as IPoolable,
        /// so Tick must check the type to find the right pool.
        /// </summary>
        private readonly List<(IPoolable Notification, float HideAt)> _shown = new List<(IPoolable, float)>();
        /// <summary>
        /// History's backing list, in show order. Simple entries are the text; icon entries are the
        /// title and lines joined by newlines.
        /// </summary>
        private readonly List<string> _history = new List<string>();

        public AdventureNotification(Settings settings, IUIPool<SimpleNotification> simplePool, IUIPool<IconNotification> iconPool,
            ILocalizationHandler localization, ITime time, [InjectOptional] IClientAdventureFacade facade,
            [InjectOptional] Fennelia.Cartography.ICartographyConverter converter)
        {
            _converter = converter;
            // A null settings object falls back to the default 3-second duration.
            _settings = settings ?? new Settings();
            _simplePool = simplePool;
            _iconPool = iconPool;
            _localization = localization;
            _time = time;
            _facade = facade;
        }

        public IReadOnlyList<string> History => _history;

        public void ShowPenalty(int commanderId, Vector2Int entityId, List<RuntimePenaltyDataContainer> penaltyDataContainers)
        {
            // A null list becomes empty, giving a title-only popup; each line is the container's
            // ToString.
            ShowIcon(_localization.GetText("Adventure/Notification/Penalty", CommanderName(commanderId)),
                (penaltyDataContainers ?? new List<RuntimePenaltyDataContainer>()).Select(penalty => penalty.ToString()));
        }

        public void ShowReward(int commanderId, Vector2Int entityId, List<RuntimeRewardDataContainer> rewardDataContainers)
        {
            ShowIcon(_localization.GetText("Adventure/Notification/Reward", CommanderName(commanderId)),
                (rewardDataContainers ?? new List<RuntimeRewardDataContainer>()).Select(reward => reward.ToString()));
        }

        public void ShowReward(int commanderId, params ArtifactTypes[] artifact)
        {
            ShowIcon(_localization.GetText("Adventure/Notification/Reward", CommanderName(commanderId)),
                artifact.Select(type => _localization.GetText("Artifacts/" + type)));
        }

        public void ShowClaimNotification(OnMapEntityClaimedPayload claimPayload)
        {
            // Vector3.zero puts the popup at the screen origin.
            ShowSimple(_localization.GetText("Adventure/Notification/Claimed", claimPayload.MapEntityId, claimPayload.NewTeamId), Vector3.zero);
        }

        public void ShowPillageNotification(OnBuildingPillagedPayload pillagedPayload)
        {
            // The new pillaged state picks the key: true shows the pillaged text, false the
            // repaired text.
            ShowSimple(_localization.GetText(pillagedPayload.NewIsPillagedState ? "Adventure/Notification/Pillaged" : "Adventure/Notification/Repaired",
                pillagedPayload.EntityId), Vector3.zero);
        }

        public void ShowEntityNotification(string notificationKey, int entityId)
        {
            ShowSimple(_localization.GetText(notificationKey, entityId), Vector3.zero);
        }

        public void ShowCommanderNotification(string notificationKey, int commanderId, params object[] translationParameters)
        {
            ShowSimple(_localization.GetText(notificationKey, translationParameters), CommanderScreenPosition(commanderId));
        }

        // Where the commander stands on the screen.
        private Vector3 CommanderScreenPosition(int commanderId)
        {
            ICommanderState commander = _facade?.Commanders.Get(commanderId);
            // Falls back to the screen origin if the commander is unknown, the converter is
            // absent, or there is no main camera.
            return commander == null || _converter == null || Camera.main == null
                ? Vector3.zero
                : Camera.main.WorldToScreenPoint(_converter.PointToWorld(new Unity.Mathematics.int2(commander.Position.x, commander.Position.y)));
        }

        public void ShowCursorNotification(string notificationKey)
        {
            // The popup appears at the cursor's position at the moment of the call.
            ShowSimple(_localization.GetText(notificationKey), UnityEngine.Input.mousePosition);
        }

        public void ShowSiegeChangeNotification(int entityId, MapEntityClaimState state)
        {
            // The key ends in the claim state's enum name.
            ShowSimple(_localization.GetText("Adventure/Notification/Siege/" + state, entityId), Vector3.zero);
        }

        public void ShowClaimNotificationWithResources(int entityId, ClaimMapEntityAction selectedAction, IncomeGeneratorLevelDefinition incomeGenerator)
        {
            // When there is no income generator the popup has a title only.
            ShowIcon(_localization.GetText("Adventure/Notification/Claimed", entityId, selectedAction),
                incomeGenerator == null ? Enumerable.Empty<string>() : new[] { incomeGenerator.ToString() });
        }

        public void ShowEntitySiegeLootNotification(string notificationKey, int entityId)
        {
            ShowSimple(_localization.GetText(notificationKey, entityId), Vector3.zero);
        }

        public void ShowCenteredNotification(string notificationKey, object[] parameters = null)
        {
            // The popup is centred on the screen, so a 1920×1080 screen gives (960, 540). Null
            // parameters become an empty array.
            ShowSimple(_localization.GetText(notificationKey, parameters ?? Array.Empty<object>()), new Vector3(Screen.width / 2f, Screen.height / 2f));
        }

        public void ShowCenteredNotificationHeavy(string notificationKey, object[] parameters = null)
        {
            ShowIcon(_localization.GetText(notificationKey, parameters ?? Array.Empty<object>()), Enumerable.Empty<string>());
        }

        public void ShowLevelUpNotification(int commanderId)
        {
            ShowSimple(_localization.GetText("Adventure/Notification/LevelUp", CommanderName(commanderId)), Vector3.zero);
        }

        public void ShowSimpleNotification(string key, Vector3 screenPosition)
        {
            ShowSimple(_localization.GetText(key), screenPosition);
        }

        public void Tick()
        {
            float now = _time.Time;
            // The expired entries are copied with ToList first, because removing from _shown while
            // enumerating a query over it would throw.
            foreach (var shown in _shown.Where(shown => shown.HideAt <= now).ToList())
            {
                _shown.Remove(shown);
                // The popup's type decides which pool takes it back.
                if (shown.Notification is SimpleNotification simple)
                {
                    _simplePool.Despawn(simple);
                }
                else if (shown.Notification is IconNotification icon)
                {
                    _iconPool.Despawn(icon);
                }
            }
        }

        private void ShowSimple(string text, Vector3 screenPosition)
        {
            _history.Add(text);
            SimpleNotification notification = _simplePool.Spawn();
            notification.Show(text, screenPosition);
            // At time 10 with a duration of 3, the popup is despawned by the first Tick at time 13
            // or later.
            _shown.Add((notification, _time.Time + _settings.Duration));
        }

        private void ShowIcon(string title, IEnumerable<string> lines)
        {
            // The lines are built once so the history entry and the popup show the same lines.
            List<string> list = lines.ToList();
            _history.Add(string.Join("\n", new[] { title }.Concat(list)));
            IconNotification notification = _iconPool.Spawn();
            notification.Show(title, list);
            _shown.Add((notification, _time.Time + _settings.Duration));
        }

        private string CommanderName(int commanderId)
        {
            // An unknown commander, or a missing facade, shows the id as text, for example "7".
            return _facade?.Commanders.Get(commanderId) != null ? _facade.Commanders.GetName(commanderId) : commanderId.ToString();
        }
    }
}
