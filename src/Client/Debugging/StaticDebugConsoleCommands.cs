/*
 * Console commands that need no injected services: listing the registered commands and reloading
 * the active scene through an asynchronous load that is polled until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QFSW.QC;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SongsOfConquest.Client.Debugging
{
    public static class StaticDebugConsoleCommands
    {
        [Command("get-commands")]
        public static IEnumerable<CommandData> GetUniqueCommands()
        {
            // Overloads share a command name, so duplicates are dropped by name, keeping the first
            // one seen, and the rest are sorted alphabetically.
            return QuantumConsoleProcessor
                .GetAllCommands()
                .DistinctBy(x => x.CommandName)
                .OrderBy(x => x.CommandName);
        }

        static async Task PollUntilAsync(int pollInterval, Func<bool> predicate)
        {
            // The predicate is checked before each wait, so it returns at once if already true; 16
            // ms is about one frame at 60 fps.
            while (!predicate())
            {
                await Task.Delay(pollInterval);
            }
        }

        [Command(Prefix = PrefixType.Actions)]
        static async Task LoadScene
        (
            [CommandParameterDescription("'Single' mode replaces the current scene with the new scene, whereas 'Additive' merges them")]
            LoadSceneMode loadMode = LoadSceneMode.Single
        )
        {
            // Reloads the active scene by its name; Additive mode loads a second copy next to the
            // current one.
            var loadSceneOperation = SceneManager.LoadSceneAsync(GetCurrentScene(), loadMode);
            await PollUntilAsync(16, () => loadSceneOperation.isDone);
        }
        
        static string GetCurrentScene()
        {
            return SceneManager.GetActiveScene().name;
        }
    }
}
