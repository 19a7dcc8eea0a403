/*
 * Declares a Unity component type in the adventure client namespace. The imports bring in command,
 * UI, input and gamestate namespaces, but the class body uses none of them.
 */
using SongsOfConquest.Client.Commands;
using SongsOfConquest.Client.Configuration;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Utils;
using SongsOfConquest.Client.Utils.Extensions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Commands;
using SongsOfConquest.Common.Faction;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Generation.Map;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Network;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Selectable = UnityEngine.UI.Selectable;

namespace SongsOfConquest.Client.Adventure
{
	/// <summary>
	/// The class has no members of its own, so attaching it gives only MonoBehaviour's inherited
	/// behaviour.
	/// </summary>
	public class PurchaseTroopsInteractionMenu : MonoBehaviour
	{
	}
}
