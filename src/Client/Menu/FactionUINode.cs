/*
 * Replaces this object's Image sprite with a faction-specific one, looked up by faction index and
 * the current sprite's name. The lookup finishes asynchronously, and the sprite is swapped only if
 * the callback gets a non-null result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Menu
{
    [RequireComponent(typeof(Image)), ExecuteInEditMode]
    public class FactionUINode : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private bool _useNativeSize;

        private Image Image
        {
            get
            {
                // Falls back to the Image on this object when none was assigned, and caches it for
                // later calls.
                if (_image == null) _image = GetComponent<Image>();

                return _image;
            }
        }

        public void SetFaction(int faction)
        {
            // The current sprite's name is the lookup key, so without a sprite there is nothing to
            // map.
            if (Image.sprite == null)
            {
                Debug.LogError(gameObject.name + " has null sprite.", gameObject);
                return;
            }

            Client.UI.FactionUIMapping.Instance.GetFactionSprite(faction, Image.sprite.name).Wait(factionSprite =>
            {
                // A null result leaves the existing sprite unchanged.
                if (factionSprite != null)
                {
                    Image.sprite = factionSprite;
                    
                    if (_useNativeSize) Image.SetNativeSize();
                }
            });
        }
    }
}
