/*
 * Shows one titled group of text rows: a header plus rows cloned from a prefab under a container.
 * Clear destroys every row under that container, and destroying this component clears them as
 * well.
 */
using SongsOfConquest.Client.UI;
using TMPro;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
	public class CommanderSheetTempEffectEntry : MonoBehaviour
	{
		[SerializeField]
		private UITextMesh _header;
		[SerializeField]
		private Transform _entryContainer;
		[SerializeField] 
		private CommanderSheetSummaryEntry _entryPrefab;

		public void SetHeader(string text)
		{
			_header.text = text;
		}

		public void AddEntry(string text)
		{
			var go = Instantiate(_entryPrefab, _entryContainer);
			go.SetText(text);
			go.enabled = true;
		}

		public void Clear()
		{
			foreach (Transform child in _entryContainer)
			{
				Destroy(child.gameObject);
			}
		}


		private void OnDestroy()
		{
			Clear();
		}
	}
}
