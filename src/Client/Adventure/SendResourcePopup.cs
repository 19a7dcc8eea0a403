using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    // The popup for sending resources to another team, shown next to the button that opened it.
    public class SendResourcePopup : MonoBehaviour
    {
        public int TargetTeamId { get; private set; } = -1;

        public void Show(int targetTeamId, Vector3 position)
        {
            TargetTeamId = targetTeamId;
            transform.position = position;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            TargetTeamId = -1;
            gameObject.SetActive(false);
        }
    }
}
