using UnityEngine;

namespace SongsOfConquest.Client.InputManagement.Icons
{
    // The on-screen hint showing which input triggers a widget.
    public class InputIcon : MonoBehaviour
    {
        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}
