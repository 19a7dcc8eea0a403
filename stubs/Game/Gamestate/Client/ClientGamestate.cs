// Stand-in for the client's view of the adventure: the client facade contract, turn payloads, selection and music state.
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest.Client.Gamestate
{
    public interface IClientAdventureFacade : ICommonAdventureFacade
    {
        bool IsGameStarted { get; }
        AdventureGameResult Result { get; }
        (ScoutingDetailLevel DetailLevel, string TextKey) CalculateScoutingDetailLevel(Vector2Int point, ITeamState scoutingTeam);
        ITroopState[] GetAllBattlingTroopsForCommander(int commanderId);
        IEnumerable<ITroopState> GetChildTroops(int parentId, TroopParentType parentType);
        int GetFirstEmptyFormationIndex(int parentId, TroopParentType parentType);
        int GetMaxTroopSize(TroopReference reference, TroopParentType parentType, int parentId);
        void PrepareStateForHostMigration();
        SerializedAdventureState Serialize();
        void Deserialize(SerializedAdventureState state);
    }

    public class OnNewTurnPayload
    {
        public AdventureTurnData NewTurn;
        public int RoundNumber;
    }

    public enum SelectionSource
    {
        Unknown,
        UI,
        HUD
    }

    public class CommanderChangedPayload
    {
        public ICommanderState SelectedCommander;
        public ICommanderState DeselectedCommander;
    }

    public interface ISelectionHandler
    {
        event Action<CommanderChangedPayload> OnCommanderChanged;
        event Action<MapEntityChangedPayload> OnMapEntityChanged;
        ICommanderState SelectedCommander { get; }
        IMapEntity SelectedMapEntity { get; }
        void Select(ICommanderState commander, SelectionSource source);
        void Select(IMapEntity mapEntity, SelectionSource source);
        void ClearMapEntity();
    }

    // Holds the current selection; selecting raises the change events with the old and new selection.
    public class SelectionHandler : ISelectionHandler
    {
        public event Action<CommanderChangedPayload> OnCommanderChanged;
        public event Action<MapEntityChangedPayload> OnMapEntityChanged;

        public ICommanderState SelectedCommander { get; private set; }
        public IMapEntity SelectedMapEntity { get; private set; }
        public SelectionSource LastSource { get; private set; }

        public void Select(ICommanderState commander, SelectionSource source)
        {
            LastSource = source;
            var previous = SelectedCommander;
            SelectedCommander = commander;
            if (previous != commander)
            {
                OnCommanderChanged?.Invoke(new CommanderChangedPayload { SelectedCommander = commander, DeselectedCommander = previous });
            }
        }

        public void Select(IMapEntity mapEntity, SelectionSource source)
        {
            LastSource = source;
            var previous = SelectedMapEntity;
            SelectedMapEntity = mapEntity;
            if (previous != mapEntity)
            {
                OnMapEntityChanged?.Invoke(new MapEntityChangedPayload { SelectedMapEntity = mapEntity, DeselectedMapEntity = previous });
            }
        }

        public void ClearMapEntity()
        {
            Select((IMapEntity)null, LastSource);
        }
    }

    public enum MusicType
    {
        Default,
        Peaceful,
        Mysterious,
        Dark,
        Epic,
    }

    public enum MusicImportance
    {
        Default,
        PlayerInitiated
    }

    public interface IMusicManager
    {
        void SetType(MusicType type, MusicImportance importance, bool isBattle);
        void SetFaction(FactionTypes faction);
        string Log();
    }

    // Keeps the music that is asked for; a request of lower importance does not replace a player's choice.
    public class MusicManager : IMusicManager
    {
        public MusicType CurrentType { get; private set; }
        public MusicImportance CurrentImportance { get; private set; }
        public bool IsBattle { get; private set; }
        public FactionTypes CurrentFaction { get; private set; } = FactionTypes.None;

        public void SetType(MusicType type, MusicImportance importance, bool isBattle)
        {
            if (importance < CurrentImportance && !isBattle)
            {
                return;
            }
            CurrentType = type;
            CurrentImportance = importance;
            IsBattle = isBattle;
        }

        public void SetFaction(FactionTypes faction)
        {
            CurrentFaction = faction;
        }

        public string Log()
        {
            return $"Music: {CurrentType} ({CurrentImportance}{(IsBattle ? ", battle" : "")}), faction: {CurrentFaction}";
        }
    }
}
