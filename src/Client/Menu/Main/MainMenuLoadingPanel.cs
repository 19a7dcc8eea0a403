/*
 * Shows and hides a loading window with a header and a status line. Show fills both texts before
 * it turns the window on, and the two update methods can change either text later while the window
 * stays visible.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Main
{
	public class MainMenuLoadingPanel : MonoBehaviour
	{
		[SerializeField] private Transform _windowTransform = default;
		[SerializeField] private UITextMesh _headerText = default;
		[SerializeField] private UITextMesh _loadingText = default;

		public void Show(string header, string loadingText)
		{
			UpdateHeaderText(header);
			UpdateLoadingText(loadingText);
			_windowTransform.gameObject.SetActive(true);
		}
		
		public void UpdateHeaderText(string header)
		{
			_headerText.Text = header;
		}

		public void UpdateLoadingText(string loadingText)
		{
			_loadingText.Text = loadingText;
		}

		public void Hide()
		{
			_windowTransform.gameObject.SetActive(false);
		}
	}
}
