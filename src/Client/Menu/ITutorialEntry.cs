/*
 * Declares a tutorial entry: the input modes it shows for, codex visibility, category, layout,
 * header, description key, slide-show pages and a delay.
 */
using SongsOfConquest.Common.Utilities;
using System.Collections.Generic;

namespace SongsOfConquest.Client.Menu
{
    public interface ITutorialEntry : IManifestableObject
    {
        InputManagement.InputModeMask ShowForInputModes { get; }
        bool ShouldBeShownInCodex { get; }

        TutorialCategory Category { get; }
        TutorialLayout Layout { get; }

        string Header { get; }
        string SimpleDescriptionKey { get; }
        List<TutorialPage> SlideShowPages { get; }

        /// <summary>
        /// This is a byte, so only values from 0 to 255 fit.
        /// </summary>
        byte Delay { get; }
    }
}
