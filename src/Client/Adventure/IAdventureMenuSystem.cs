using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Adventure.Menu;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Adventure.UI.Trading;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Entities.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.UI.AdventureUI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.DataTypes;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Entities.Components;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Statistics;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using Async = Fennelia.Utilities.Async;
using Random = UnityEngine.Random;

namespace SongsOfConquest.Client.Adventure
{
	/// <summary>
	/// The adventure scene's menus and notifications, as the reactive menu system and the HUD call them.
	/// </summary>
	public interface IAdventureMenuSystem
	{
	}
}
