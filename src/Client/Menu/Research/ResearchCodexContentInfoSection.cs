/*
 * Shows a header and description pair, hiding either text when it is empty and showing the
 * background only together with the header.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Research
{
	public class ResearchCodexContentInfoSection : MonoBehaviour
	{
		[SerializeField] private UITextMesh _header;
		[SerializeField] private GameObject _background;
		[SerializeField] private UITextMesh _description;

		public void Set(string localizedHeader, string localizedDescription)
		{
			_header.Text = localizedHeader;
			_description.Text = localizedDescription;
		
			_description.Active = !string.IsNullOrEmpty(localizedDescription);
			_header.Active = !string.IsNullOrEmpty(localizedHeader);
			
			// A section with an empty header, such as a cost-less body line, therefore has no
			// background.
			_background.SetActive(_header.Active);
		}
	}
}
