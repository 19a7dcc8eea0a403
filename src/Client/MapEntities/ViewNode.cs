/*
 * Switches all direct children of its object on or off together. ViewController decides which by
 * comparing IsVisibleForTypes with the current view type.
 */
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{

    //Enable/Disable child game objects based on IsVisibleForTypes flags
    public class ViewNode : MonoBehaviour
    {
        [EnumFlag]
        public ViewComponent.ViewType IsVisibleForTypes;

        public void SetVisibile(bool visible)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(visible);
            }
        }
    }
}
