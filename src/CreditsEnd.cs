/*
 * Final credits block; Setup writes the given thank-you string into its serialized text component.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using TMPro;
using UnityEngine;

public class CreditsEnd : MonoBehaviour
{
    [SerializeField]
    private UITextMesh thankYouText = default;

    public void Setup(string thankYou)
    {
        ((IUITextMesh)thankYouText).Text = thankYou;
    }
}
