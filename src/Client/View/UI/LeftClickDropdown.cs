/*
 * Dropdown that opens only on a left click and can attach a tooltip to each list item. Tooltips
 * added with AddTooltip are handed out in order as items are created, and the counter resets when
 * the list is destroyed, so on each opening the n-th created item gets the n-th tooltip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SongsOfConquest.Client.Menu.Tooltip;

namespace SongsOfConquest.Client.View.UI {
	public class LeftClickDropdown : Dropdown {
		[SerializeField, HideInInspector]
		private List<TooltipDescription> _tooltips = new List<TooltipDescription>();
		[SerializeField, HideInInspector]
		private int _tooltipIndex;

		public override void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) {
				return;
			}

			Show();
		}

		protected override DropdownItem CreateItem(DropdownItem itemTemplate) {
			var item = Instantiate(itemTemplate);

			// Items past the tooltip count get no tooltip.
			if (_tooltips.Count > _tooltipIndex) {
				var behaviour = item.gameObject.AddComponent<TooltipBehaviour>();

				behaviour.SetTooltip(_tooltips[_tooltipIndex]);
				_tooltipIndex++;
			}

			return item;
		}

		protected override void DestroyDropdownList(GameObject dropdownList) {
			_tooltipIndex = 0;

			base.DestroyDropdownList(dropdownList);
		}

		public void AddTooltip(TooltipDescription tooltip) {
			_tooltips.Add(tooltip);
		}
	}
}
