using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Defines a single category section in the Codex, containing a section title and a list of content items.
    /// </summary>
    public class CodexCategoryDefinition
    {
        /// <summary>
        /// Localization key for the category section title.
        /// </summary>
        public string SectionNameKey;
        /// <summary>
        /// The content items within this category.
        /// </summary>
        public List<CodexCategoryContentDefinition> ContentDefinitions = new();
    }

    /// <summary>
    /// Defines a single content entry (subcategory link) within a Codex category.
    /// </summary>
    public class CodexCategoryContentDefinition
    {
        /// <summary>
        /// Localization key for the content entry name.
        /// </summary>
        public string NameKey;
        /// <summary>
        /// Unique identifier of this content entry.
        /// </summary>
        public object UniqueIdentifier;
        /// <summary>
        /// If true, use ContentColor to color the display name. If false, default color is used.
        /// </summary>
        public bool HasContentColor;
        /// <summary>
        /// Color to apply to the content name when HasContentColor is true.
        /// </summary>
        public Color ContentColor;
    }
}
