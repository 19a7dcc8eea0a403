/*
 * Opens the codex through the injected menu system as soon as the scene starts.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class CodexMenuPlaygroundStarter : MonoBehaviour
    {
        [Inject]
        private IMenuSystem _menuSystem;

        private void Start()
        {
            _menuSystem.ShowCodex();
        }
    }
}
