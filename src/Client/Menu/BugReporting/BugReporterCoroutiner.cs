/*
 * Exposes StartCoroutine so code that has no MonoBehaviour of its own can run coroutines on this
 * object.
 */
using System.Collections;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Client.Menu.BugReporting
{
    public class BugReporterCoroutiner : MonoBehaviour
    {
        public void BeginCoroutine(IEnumerator enumerator)
        {
            this.StartCoroutine(enumerator);
        }
    }
}
