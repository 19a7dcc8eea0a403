/*
 * Bridges HUD signals to the notification HUD: a commander notification key is localized and added
 * to the HUD under the commander's team and map position, and each new turn switches the HUD to
 * the local team in control. Subscriptions are made in Initialize and removed in Dispose, so the
 * listener acts only between those two calls.
 */
using System;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    // A text with one argument, handed to the localization as a single value.
    public struct TextArgumentPair<TText, TArgument>
    {
        public TextArgumentPair(TText text, TArgument argument)
        {
            Text = text;
            Argument = argument;
        }

        public TText Text { get; }
        public TArgument Argument { get; }

        public override string ToString()
        {
            // The text and argument joined by one space: text "Gold" with argument 5 gives "Gold
            // 5".
            return $"{Text} {Argument}";
        }
    }

    // Puts the commander notifications that the HUD signals raise into the notification HUD of
    // the commander's team, at the commander's position.
    public class NotificationHUDListener : IInitializable, IDisposable
    {
        private readonly INotificationHUD _notificationHUD;
        private readonly IHUDActionSignals _actionSignals;
        private readonly IClientAdventureFacade _facade;
        private readonly ILocalizationHandler _localization;

        public NotificationHUDListener(INotificationHUD notificationHUD, IHUDActionSignals actionSignals, IClientAdventureFacade facade,
            ILocalizationHandler localization)
        {
            _notificationHUD = notificationHUD;
            _actionSignals = actionSignals;
            _facade = facade;
            _localization = localization;
        }

        public void Initialize()
        {
            _actionSignals.ShowCommanderNotification += HandleCommanderNotification;
            _facade.Commands.OnNewTurn += HandleNewTurn;
        }

        public void Dispose()
        {
            // Removes exactly the handlers Initialize added, so no notification reaches the HUD
            // after disposal.
            _actionSignals.ShowCommanderNotification -= HandleCommanderNotification;
            _facade.Commands.OnNewTurn -= HandleNewTurn;
        }

        // The HUD shows the notifications of the team in control.
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            // The payload is not used; the team is read from the facade when the turn starts.
            _notificationHUD.SetTeam(_facade.Teams.LocalTeamInControlId);
        }

        private void HandleCommanderNotification(string notificationKey, int commanderId)
        {
            ICommanderState commander = _facade.Commanders.Get(commanderId);
            // A notification for an unknown commander is dropped.
            if (commander == null)
            {
                return;
            }

            // The notification goes to the commander's team, whichever team the HUD is showing at
            // the time.
            _notificationHUD.AddNotification(commander.TeamId, new NotificationHUDEntryInformation
            {
                Text = _localization.GetText(notificationKey),
                WorldPosition = commander.Position
            });
        }
    }
}
