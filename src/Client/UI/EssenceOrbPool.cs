/*
 * Keeps a reusable pool of small essence-orb images so UI can show essence icons without creating
 * and destroying objects each time. The constructor creates a holder object where idle orbs wait.
 * Initialize must run before Take, Recycle or Dispose, because it is what builds the pool. Take
 * pulls an orb, moves it under the caller's parent and sets its tooltip; its sprite is filled in
 * later, when the icon factory delivers it. The deactivator hides returned orbs and moves them
 * back under the holder.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class EssenceOrbPool : IInitializable, System.IDisposable, IEssenceOrbPool
    {
        [Inject]
        private IMenuIconFactory _menuIconFactory;

        [Inject]
        private ILocalizationHandler _localizationHandler;

        private SimplePool<UIImage> _pool;
        private Transform _poolParent;

        public EssenceOrbPool(Transform defaultParent)
        {
            // Idle orbs live under this holder, parented to the given default parent, so they stay
            // out of any UI layout while unused.
            var parent = new GameObject("EssenceOrbPool");
            parent.transform.SetParent(defaultParent);
            _poolParent = parent.transform;
        }

        public void Initialize()
        {
            _pool = new SimplePool<UIImage>(PoolCreator, 10, true, PoolActivator, PoolDeactivator, PoolDestructor);
        }

        public void Dispose()
        {
            _pool.RecycleAll();
        }

        public UIImage Take(Transform parent, EssenceType type, bool showTooltip)
        {
            var essenceObj = _pool.Take();

            // The sprite arrives through a callback, so it may be set after Take has returned;
            // native size and unit scale are applied only once the sprite is known.
            _menuIconFactory.GetSmallEssenceIcon(type).Then((sprite) =>
            {
                essenceObj.Sprite = sprite;
                essenceObj.SetNativeSize();
                essenceObj.transform.localScale = Vector3.one;
            });

            if (showTooltip)
            {
                // The tooltip pairs a shared intro text with a text looked up by the essence
                // type's name, for example "Units/Types/Fire" for Fire.
                essenceObj.SetTooltip(_localizationHandler.GetText("Units/Types/EssenceIntro"),
                    _localizationHandler.GetText($"Units/Types/{type}"));
            }
            else
            {
                essenceObj.SetTooltip(string.Empty);
            }

            // Scale is reset after reparenting, since moving the orb under a differently scaled
            // parent can leave it with a different local scale.
            essenceObj.transform.SetParent(parent);
            essenceObj.transform.localScale = Vector3.one;
            return essenceObj;
        }

        public void Recycle(UIImage essenceOrb)
        {
            // Only orbs the pool currently counts as active are returned, so recycling the same
            // orb twice, or an orb from elsewhere, does nothing.
            if (_pool.GetActive().Contains(essenceOrb))
            {
                _pool.Recycle(essenceOrb);
            }
        }

        private UIImage PoolCreator()
        {
            var newEssenceOrb = new GameObject("EssenceOrb");
            newEssenceOrb.SetActive(true);
            newEssenceOrb.transform.SetParent(_poolParent.transform);
            var img = newEssenceOrb.AddComponent<UIImage>();
            img.transform.localScale = Vector3.one;
            // New orbs start in the same hidden, holder-parented state as recycled ones.
            PoolDeactivator(img);
            return img;
        }

        private void PoolActivator(UIImage obj)
        {
            obj.gameObject.SetActive(true);
        }

        private void PoolDeactivator(UIImage obj)
        {
            obj.gameObject.SetActive(false);
            // Moving the orb back under the holder takes it out of whatever layout it was placed
            // in by Take.
            obj.transform.SetParent(_poolParent);
        }

        private void PoolDestructor(UIImage obj)
        {
            GameObject.Destroy(obj.gameObject);
        }
    }
}
