/*
 * One round marker; SetFilled shows or hides its fill child.
 */
using UnityEngine;


namespace SongsOfConquest.Client.Adventure.UI
{
    public class TownStatusControllerRoundEntry : MonoBehaviour
    {
        [SerializeField] Transform _filledSlot = default;

        public void SetFilled(bool filled)
        {
            _filledSlot.gameObject.SetActive(filled);
        }
    }
}
