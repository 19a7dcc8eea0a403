/*
 * Pool for essence orb images: Take gets an orb for an EssenceType under a parent, and Recycle
 * hands it back.
 */
namespace SongsOfConquest.Client.UI
{
    using Common.Gamestate;

	public interface IEssenceOrbPool
    {
        UIImage Take(UnityEngine.Transform parent, EssenceType type, bool showTooltip);
        void Recycle(UIImage essenceOrb);
    }
}
