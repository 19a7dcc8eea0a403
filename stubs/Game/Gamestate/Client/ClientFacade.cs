// Stand-in for the client facade helpers: tooltip details of troops, towns and commanders, and ending the turn.
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class DetailsDescription
    {
        public string NameKey;
        public string DescriptionKey;
    }

    public class AdventureTroopDetails : IDetails
    {
        public TroopReference Reference;
        public string NameKey;
        public int Size;
        public int MaxTroopSize;
        public bool UseSidePanels;

        public DetailsFrame Frame => DetailsFrame.Widget;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeaderDivider(loc.GetText(NameKey));
            drawer.AddImageDivider();
            drawer.AddTextWithBackground(loc.GetText("Common/Troops/Size"), MaxTroopSize > 0 ? $"{Size}/{MaxTroopSize}" : Size.ToString());
            drawer.AddSpace();
        }
    }

    public class AdventureTownDetails : IDetails
    {
        public enum TownViewMode
        {
            Generic,
            Owned,
            Partner
        }

        public class TroopAmounts
        {
            public string LocalizedName;
            public int Amount;
            public int Income;
            public bool IncomeMultiplierNotConsidered;
        }

        public string NameKey;
        public int OwningTeamId = -1;
        public TownViewMode ViewMode;
        public string InputKey;
        public InputType InputType;
        public string SecondaryInputKey;
        public InputType SecondaryInputType;
        public string ThirdInputKey;
        public InputType ThirdInputType;
        public List<TroopAmounts> AvailableTroops = new List<TroopAmounts>();

        public DetailsFrame Frame => DetailsFrame.Widget;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeaderDivider(loc.GetText(NameKey));
            foreach (var troop in AvailableTroops)
            {
                drawer.AddTextWithBackground(troop.LocalizedName, $"{troop.Amount} (+{troop.Income})");
            }
            if (!string.IsNullOrEmpty(InputKey))
            {
                drawer.AddImageDivider();
                drawer.AddTextWithBackground(loc.GetText(InputKey), string.IsNullOrEmpty(SecondaryInputKey) ? string.Empty : loc.GetText(SecondaryInputKey));
            }
            drawer.AddSpace();
        }
    }

    public class AdventureHostileTownDetails : IDetails
    {
        public DetailsDescription Description = new DetailsDescription();
        public ScoutingDetailLevel ScoutingLevel;
        public string ScoutingReason;
        public List<TroopReference> Garrison = new List<TroopReference>();

        public DetailsFrame Frame => DetailsFrame.Widget;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeaderDivider(loc.GetText(Description.NameKey));
            drawer.AddImageDivider();
            if (ScoutingLevel == ScoutingDetailLevel.Unknown)
            {
                drawer.AddTextWithBackground(loc.GetText("Adventure/Scouting/Unknown"), string.IsNullOrEmpty(ScoutingReason) ? string.Empty : loc.GetText(ScoutingReason));
            }
            else
            {
                drawer.AddTextWithBackground(loc.GetText("Adventure/Scouting/Garrison"), ScoutingLevel == ScoutingDetailLevel.Full ? Garrison.Sum(t => t.Size).ToString() : Garrison.Count.ToString());
            }
            drawer.AddSpace();
        }
    }

    public class AdventureCommanderDetails : IDetails
    {
        public string NameKey;
        public int Level;
        public int TeamId;
        public int TroopCount;
        public bool IsHostile;
        public ScoutingDetailLevel ScoutingLevel = ScoutingDetailLevel.Full;
        public bool CanMoveToDestination;

        public DetailsFrame Frame => DetailsFrame.Widget;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeaderDivider(loc.GetText(NameKey));
            drawer.AddImageDivider();
            drawer.AddTextWithBackground(loc.GetText("Commanders/Tooltip/Level"), Level.ToString());
            if (!IsHostile || ScoutingLevel == ScoutingDetailLevel.Full)
            {
                drawer.AddTextWithBackground(loc.GetText("Commanders/Tooltip/Troops"), TroopCount.ToString());
            }
            drawer.AddSpace();
        }
    }

    public enum EndTurnType
    {
        CanEndTurn,
        UnitsWithMovesAreActive,
        CantEndTurn
    }

    public interface IEndTurnProvider
    {
        EndTurnType CanEndTurn(out string message, bool isReady);
        bool TryEndTurn(out string message, bool isReady);
    }

    // Ends the local team's turn through the facade: the team is marked ready and the turn queue moves on.
    public class EndTurnProvider : IEndTurnProvider
    {
        private readonly IClientAdventureFacade _facade;

        public EndTurnProvider(IClientAdventureFacade facade)
        {
            _facade = facade;
        }

        public EndTurnType CanEndTurn(out string message, bool isReady)
        {
            message = string.Empty;
            int teamId = _facade.Teams.LocalTeamInControlId;
            if (!_facade.Commands.CanSetReadyToEndTurn(teamId, isReady))
            {
                return EndTurnType.CantEndTurn;
            }
            if (isReady && _facade.Commanders.GetForTeam(teamId).Any(c => c.IsAlive && !c.IsStoredInBuilding() && c.MovesLeft > 0))
            {
                message = "Adventure/EndTurn/UnitsWithMovesLeft";
                return EndTurnType.UnitsWithMovesAreActive;
            }
            return EndTurnType.CanEndTurn;
        }

        public bool TryEndTurn(out string message, bool isReady)
        {
            var canEndTurn = CanEndTurn(out message, isReady);
            if (canEndTurn == EndTurnType.CantEndTurn)
            {
                return false;
            }
            _facade.Commands.SetReadyToEndTurn(_facade.Teams.LocalTeamInControlId, isReady);
            return true;
        }
    }

    public interface IClientSyncStateLookup
    {
        ClientSyncState GetState(int clientId);
    }

    // The sync state each client last reported; a client that reported nothing is in the default state.
    public class ClientSyncStateLookup : IClientSyncStateLookup
    {
        private readonly Dictionary<int, ClientSyncState> _states = new Dictionary<int, ClientSyncState>();

        public ClientSyncState GetState(int clientId)
        {
            return _states.TryGetValue(clientId, out var state) ? state : new ClientSyncState { StateType = ClientSyncStateType.Default };
        }

        public void SetState(int clientId, ClientSyncStateType stateType)
        {
            _states[clientId] = new ClientSyncState { StateType = stateType };
        }
    }

    public static class AdventureDetailUtilities
    {
        // One line per troop: its size and name when fully scouted, only its name when partly, and just the faction when unknown.
        public static List<string> GetTroopTexts(IEnumerable<TroopDetails> troops, ScoutingDetailLevel detailLevel, string factionNameKey, ILocalizationHandler loc)
        {
            if (detailLevel == ScoutingDetailLevel.Unknown)
            {
                return new List<string> { loc.GetText(factionNameKey) };
            }
            return troops.Select(t =>
            {
                string name = t.Unit != null ? loc.GetText(t.Unit.NameKey) : t.Troop.ToString();
                return detailLevel == ScoutingDetailLevel.Full ? $"{t.Troop.Size} {name}" : name;
            }).ToList();
        }
    }

    public static class AdventureTurnTimerManager
    {
        public static bool IsSystemActive(IClientAdventureFacade facade)
        {
            return facade.MapSettings != null && facade.MapSettings.TurnTimesEnabled && facade.Teams.HumanControlledTeamsCount > 1;
        }
    }
}
