/*
 * Declares a named codex source that lists categories, draws a content definition under a parent
 * transform, and clears.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public interface ICodexProvider
    {
        string NameKey { get; }

        List<CodexCategoryDefinition> GetCategoryDefinitions();
        void DrawContent(Transform contentParent, CodexCategoryContentDefinition contentDefinition);
        void Clear();
    }
}
