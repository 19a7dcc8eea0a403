/*
 * Records commander lines on the map: ShowDialogue turns a text key into localized text, appends
 * it with the speaker's id to Lines, and raises OnDialogueShown with the same id and text.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.UI.AdventureUI
{
    // A line said by a commander on the map.
    public interface IDialogue
    {
        void ShowDialogue(ICommanderState commander, string textKey);
    }

    // Keeps the lines said, newest last, and tells the speech bubbles.
    public class Dialogue : IDialogue
    {
        private readonly ILocalizationHandler _localization;
        private readonly List<(int CommanderId, string Text)> _lines = new List<(int CommanderId, string Text)>();

        public event Action<int, string> OnDialogueShown;

        public Dialogue(ILocalizationHandler localization)
        {
            _localization = localization;
        }

        public IReadOnlyList<(int CommanderId, string Text)> Lines => _lines;

        public void ShowDialogue(ICommanderState commander, string textKey)
        {
            // A null commander or a null or empty key is ignored: nothing is stored and no event
            // is raised.
            if (commander == null || string.IsNullOrEmpty(textKey))
            {
                return;
            }

            string text = _localization.GetText(textKey);
            // Stored before the event fires, so a listener reading Lines already finds the new
            // line at the end.
            _lines.Add((commander.Id, text));
            OnDialogueShown?.Invoke(commander.Id, text);
        }
    }
}
