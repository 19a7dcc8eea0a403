/*
 * Displays one looted artifact. SetupArtifact pulls the tooltip details, the icon and the
 * power-level background color for the artifact type from the injected lookup.
 */
using UnityEngine;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Artifacts;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class PostBattleLootEntry : MonoBehaviour
    {
        [SerializeField]
        private UITransform _mainTransform;

        [SerializeField]
        private UIImage _powerLevelSlotBackground;

        [SerializeField]
        private UIImage _artifactIcon;

        [Inject]
        private IArtifactLookup _artifactLookup;

        public void SetupArtifact(ArtifactTypes type)
        {
            _mainTransform.SetDetails(_artifactLookup.GetDetails(type, null));

            _artifactIcon.Sprite = _artifactLookup.GetIcon(type);
            _powerLevelSlotBackground.SpriteColor = _artifactLookup.GetPowerLevelColor(type);
        }
    }
}
