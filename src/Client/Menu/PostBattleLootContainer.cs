/*
 * Shows the artifacts won in a battle as a row of entries that fade in, reusing entry objects
 * through a simple pool. Show and Hide both return every active entry to the inactive queue first,
 * so entries from an earlier battle do not linger. Spawn takes from that queue and instantiates a
 * new prefab only when the queue is empty.
 */
using SongsOfConquest.Common.Artifacts;
using Zenject;
using DG.Tweening;
using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public class PostBattleLootContainer : MonoBehaviour
    {
        [SerializeField]
        private UnityTransform _mainContainer;

        [SerializeField]
        private CanvasGroup _mainContainerCanvasGroup;

        [SerializeField]
        private UnityTransform _entryParent;

        [SerializeField]
        private PostBattleLootEntry _entryPrefab;

        [Inject]
        private DiContainer _container;

        List<PostBattleLootEntry> _activeEntries = new List<PostBattleLootEntry>();
        private Queue<PostBattleLootEntry> _inactiveEntries = new Queue<PostBattleLootEntry>();

        public void Show(BattleLoot loot)
        {
            // With no artifacts there is nothing to show, so the container is hidden instead of
            // fading in empty.
            if (loot.Artifacts.Length == 0)
            {
                Hide();
                return;
            }

            _mainContainerCanvasGroup.alpha = 0;
            _mainContainer.MonoTransform.gameObject.SetActive(true);

            DespawnAll();

            // Fades from 0 to 1 over 0.4 seconds while the entries are filled in.
            _mainContainerCanvasGroup.DOFade(1, 0.4f);
            foreach (var artifact in loot.Artifacts)
            {
                var entry = Spawn();
                entry.SetupArtifact(artifact);
            }

        }

        public void Hide()
        {
            _mainContainerCanvasGroup.alpha = 0;
            _mainContainer.MonoTransform.gameObject.SetActive(false);
            DespawnAll();
        }



        private PostBattleLootEntry Spawn()
        {
            PostBattleLootEntry entry = null;

            if (_inactiveEntries.Count > 0)
            {
                entry = _inactiveEntries.Dequeue();
            }
            else
            {
                // Instantiated through the Zenject container so the entry's injected fields, such
                // as its artifact lookup, are filled.
                entry = _container.InstantiatePrefab(_entryPrefab, _entryParent.MonoTransform)
                    .GetComponent<PostBattleLootEntry>();
            }

            entry.gameObject.SetActive(true);
            _activeEntries.Add(entry);

            return entry;
        }

        private void Despawn(PostBattleLootEntry entry)
        {
            entry.gameObject.SetActive(false);
            // Moves the inactive entry to the end of its parent's children.
            entry.transform.SetAsLastSibling();
            _inactiveEntries.Enqueue(entry);
            _activeEntries.Remove(entry);
        }

        private void DespawnAll()
        {
            // Walks backwards because Despawn removes each entry from the list being iterated.
            for (var i = _activeEntries.Count - 1; i >= 0; i--)
            {
                Despawn(_activeEntries[i]);
            }

            _activeEntries.Clear();
        }
    }

}
