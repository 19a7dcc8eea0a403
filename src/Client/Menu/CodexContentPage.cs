using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Base of the codex pages that the providers draw: a header, a description and a list of
    /// text sections below them, each with an optional header.
    /// </summary>
    public abstract class CodexContentPage : MonoBehaviour
    {
        [SerializeField] protected UITextMesh _header;
        [SerializeField] protected UITextMesh _description;
        [SerializeField] private ArtifactCodexContentInfoSection _infoSectionPrefab;
        [SerializeField] private Transform _infoSectionParent;

        [Inject] protected ILocalizationHandler _localizationHandler;
        [Inject] private DiContainer _container;

        private SimpleGameObjectPool<ArtifactCodexContentInfoSection> _infoSectionPool;

        protected void ClearSections()
        {
            _infoSectionPool?.DespawnAll();
        }

        /// <summary>
        /// Both strings are shown as given, so they must already be localized.
        /// </summary>
        protected void AddSection(string localizedHeader, string localizedDescription)
        {
            // Made on first use, since the container is injected after the page wakes.
            _infoSectionPool ??= new SimpleGameObjectPool<ArtifactCodexContentInfoSection>(_infoSectionPrefab, _infoSectionParent, _container);
            _infoSectionPool.Spawn().Set(localizedHeader, localizedDescription);
        }

        private void OnDestroy()
        {
            _infoSectionPool?.DespawnAll();
            _infoSectionPool = null;
        }
    }
}
