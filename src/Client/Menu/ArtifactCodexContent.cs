/*
 * Shows one artifact's codex page. SetDefinition casts the definition's Id to ArtifactTypes and
 * uses the artifact lookup to fill in the header, description and icon. The header is the
 * localized name colored by the artifact's power-level color. Any bacterias on the definition are
 * described together in one pooled info section. Zenject must run Initialize, which builds that
 * pool from the prefab and parent, before SetDefinition is called.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class ArtifactCodexContent : MonoBehaviour
    {
        [SerializeField]
        private UITextMesh _header;
        [SerializeField]
        private UITextMesh _description;
        [SerializeField]
        private UIImage _icon;
        [SerializeField]
        private ArtifactCodexContentInfoSection _infoSectionPrefab;
        [SerializeField]
        private Transform _infoSectionParent;

        [Inject]
        private ILocalizationHandler _localizationHandler;
        [Inject]
        private IBacteriaLookup _bacteriaLookup;
        [Inject]
        private DiContainer _container;
        [Inject]
        private IArtifactLookup _artifactLookup;

        /// <summary>
        /// Created in Initialize. It is null before injection and again after OnDestroy.
        /// </summary>
        private SimpleGameObjectPool<ArtifactCodexContentInfoSection> _infoSectionPool;

        [Inject]
        public void Initialize()
        {
            _infoSectionPool = new SimpleGameObjectPool<ArtifactCodexContentInfoSection>(_infoSectionPrefab, _infoSectionParent, _container);
        }

        private void OnDestroy()
        {
            // Guards the case where Initialize never ran, so the pool was never created.
            if (_infoSectionPool != null)
            {
                _infoSectionPool.DespawnAll();
                _infoSectionPool = null;
            }
        }

        public void SetDefinition(IArtifactDataDefinition definition)
        {
            // Clears the sections spawned for the previously shown artifact before this one is
            // filled in.
            _infoSectionPool.DespawnAll();
            ArtifactTypes artifactType = (ArtifactTypes)definition.Id;

            _header.Text = _artifactLookup.GetLocalizedName(artifactType).Color(_artifactLookup.GetPowerLevelColor(artifactType));
            _description.Text = _artifactLookup.GetLocalizedDescription(artifactType);
            _icon.Sprite = _artifactLookup.GetIcon(artifactType);

            // Handle bacterias
            string bacteriaString = string.Empty;
            // Matches only a non-null list with at least one entry; otherwise no section is
            // spawned.
            if (definition.Bacterias is { Count: > 0 })
            {
                ArtifactCodexContentInfoSection infoSection = _infoSectionPool.Spawn();

                foreach (ArtifactBacteriaRef bacteriaReferenceDefinition in definition.Bacterias)
                {
                    // Details are always requested with ScalingLevel 1, using each reference's own
                    // duration type and duration.
                    var bacteriaDetails = _bacteriaLookup.GetDetails(bacteriaReferenceDefinition.BacteriaType, bacteriaReferenceDefinition.Duration.Type, bacteriaReferenceDefinition.Duration.Duration, new BacteriaCasterInformation
                    {
                        ScalingLevel = 1,
                    });

                    // Each description ends in a newline, so two bacterias with descriptions A and
                    // B give "A\nB\n", including the trailing newline.
                    bacteriaString += DetailUtilities.GetBacteriaDescription(bacteriaDetails, _localizationHandler, false, false) + "\n";
                }

                // All bacterias share this single section, which has an empty header.
                infoSection.Set(string.Empty, bacteriaString);
            }
        }
    }
}
