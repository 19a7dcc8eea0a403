using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// How the fog of war covers a map object. Unfogged, Visible and Active are the same state:
    /// the object is in view and its controllers keep its look up to date.
    /// </summary>
    public enum FogAffectableStatus
    {
        Fogged,
        Unfogged,
        Visible = Unfogged,
        Active = Unfogged
    }

    /// <summary>
    /// Base of the controllers on a map object's view. They skip work while the object is fogged
    /// and catch up when the fog system reports it in view again; without a fog system the
    /// object counts as in view.
    /// </summary>
    public abstract class AbstractMapEntityBehaviourController : MonoBehaviour
    {
        protected FogAffectableStatus FogStatus { get; private set; } = FogAffectableStatus.Unfogged;

        /// <summary>
        /// Called by the fog of war when the object's cover changes.
        /// </summary>
        public void SetFogStatus(FogAffectableStatus fogStatus)
        {
            if (FogStatus == fogStatus)
            {
                return;
            }
            FogStatus = fogStatus;
            HandleFogStatusChanged(fogStatus);
        }

        protected abstract void HandleFogStatusChanged(FogAffectableStatus fogStatus);

        public virtual void OnDestroy()
        {
        }
    }

    /// <summary>
    /// Shows a flags enum field as a set of check boxes in the inspector.
    /// </summary>
    public class EnumFlagAttribute : PropertyAttribute
    {
    }
}
