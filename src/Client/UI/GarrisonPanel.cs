/*
 * Unity component whose Start and Update callbacks have empty bodies.
 */
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public class GarrisonPanel : MonoBehaviour
    {
        private void Start()
        {
            
        }

        private void Update()
        {
            
        }
    }
}
