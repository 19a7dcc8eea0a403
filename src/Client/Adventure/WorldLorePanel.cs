/*
 * Places a lore panel at an entity's lore node, fills its texts, plays the open sound and returns
 * an Async. The Async completes when the close button or any other caller runs Hide. Show and Hide
 * share the pending Async, and Hide acts only while one exists.
 */
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Lore text of a map entity, placed at the entity's lore node. The rewards line is hidden when
    /// empty, and the returned Async completes when the panel is hidden.
    /// </summary>
    public class WorldLorePanel : MonoBehaviour, IWorldLorePanel
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private UITextMesh _headerText;
        [SerializeField] private UITextMesh _bodyText;
        [SerializeField] private UITextMesh _rewardsText;
        [SerializeField] private UIButton _closeButton;

        [Inject] private ISoundManager _soundManager;

        private Async _async;

        private void Awake()
        {
            _container.gameObject.SetActive(false);
            _closeButton.OnClicked += Hide;
        }

        public Async Show(int entityId, int commanderId, Transform loreNode, string localizedHeader, string localizedBody, string localizedRewards = "")
        {
            // With a null lore node, the panel stays wherever it was last placed.
            if (loreNode != null)
            {
                _container.transform.position = loreNode.position;
            }

            _headerText.Text = localizedHeader;
            _bodyText.Text = localizedBody;
            _rewardsText.Text = localizedRewards;
            // A null or empty rewards string hides the line, and the default argument is the empty
            // string.
            _rewardsText.Active = !string.IsNullOrEmpty(localizedRewards);
            _container.gameObject.SetActive(true);
            _soundManager.PostEvent("Adventure_LorePanelOpen");
            _async = new Async();
            return _async;
        }

        public void Hide()
        {
            // With no pending Async, Hide does nothing at all, and the container is left as it is.
            if (_async == null)
            {
                return;
            }

            _container.gameObject.SetActive(false);
            // Clearing the field before Complete makes a repeated Hide a no-op, so the Async
            // completes only once.
            Async async = _async;
            _async = null;
            async.Complete();
        }
    }
}
