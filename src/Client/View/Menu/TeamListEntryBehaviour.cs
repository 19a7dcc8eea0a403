/*
 * One row of the team list, whose write-only properties push a team's color, name, selection and
 * defeat state straight into serialized UI parts; setting Selected also switches the name text
 * between black and white.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.View.Menu {
	public class TeamListEntryBehaviour : MonoBehaviour {
		public Color Color {
			set { _colorField.color = value; }
		}
		
		public string NameText {
			set { _nameText.text = value; }
		}
		
		public bool Selected {
			set {
				_selectedSprite.gameObject.SetActive(value);
				_nameText.color = value ? Color.black : Color.white;
			}
		}

		public bool IsDead {
			set {
				_deadSprite.gameObject.SetActive(value);
			}
		}
		
		[SerializeField] private Image _colorField;
		[SerializeField] private Text _nameText;
		[SerializeField] private Image _selectedSprite;
		[SerializeField] private Image _deadSprite;
	}
}
