/*
 * One credits section: Setup writes a header string and a names string into two serialized text
 * components, and CreditsInstaller creates one section per team.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using TMPro;
using UnityEngine;

public class CreditsEntry : MonoBehaviour
{
	[SerializeField]
	private UITextMesh headerText = default;

	[SerializeField]
	private UITextMesh nameText = default;

	public void Setup(string header, string names)
	{
		((IUITextMesh)headerText).Text = header;
		((IUITextMesh)nameText).Text = names;
	}
}
