/*
 * Writes a commander's stat values as plain numbers into whichever text fields are assigned and
 * skips the ones that are not. The commander is stored even when it is null, and a null commander
 * leaves the texts showing their earlier values.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    // A commander's stats as text: offense, defense, movement, view radius and command.
    public class CommanderStatsInfo : MonoBehaviour
    {
        [SerializeField] private UITextMesh _offenseText;
        [SerializeField] private UITextMesh _defenseText;
        [SerializeField] private UITextMesh _movementText;
        [SerializeField] private UITextMesh _viewRadiusText;
        [SerializeField] private UITextMesh _commandText;

        public ICommanderState Commander { get; private set; }

        public void SetInfo(ICommanderState commander, IClientAdventureFacade facade, IFactionLookup factionLookup, bool showMovement = true,
            FontColor color = FontColor.White)
        {
            Commander = commander;
            // A null commander clears Commander but leaves the texts as they were.
            if (commander == null)
            {
                return;
            }

            Write(_offenseText, commander.Stats.Offense.Value);
            Write(_defenseText, commander.Stats.Defense.Value);
            Write(_viewRadiusText, commander.Stats.ViewRadius.Value);
            Write(_commandText, commander.Stats.Command.Value);
            // When showMovement is false the movement text is hidden but still written, so it
            // shows the current value once it is shown again.
            if (_movementText != null)
            {
                _movementText.gameObject.SetActive(showMovement);
                Write(_movementText, commander.Stats.Movement.Value);
            }
        }

        private static void Write(UITextMesh text, int value)
        {
            if (text != null)
            {
                // For example, a value of 12 is shown as "12".
                text.Text = value.ToString();
            }
        }
    }
}
