/*
 * An empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public class CodexSpacer : MonoBehaviour
    {
    }
}
