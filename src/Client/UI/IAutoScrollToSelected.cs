/*
 * Requires implementers to provide a single parameterless Refresh method.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    public interface IAutoScrollToSelected
    {
        void Refresh();
    }
}
