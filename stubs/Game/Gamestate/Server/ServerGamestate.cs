// Stand-in for the server's view of the adventure: the server facade contract and the records used to set up a new game.
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest.Server.Gamestate
{
    public enum SetupReason
    {
        Initialize,
        HostMigration
    }

    public interface IServerAdventureFacade : ICommonAdventureFacade
    {
        Action<SetupReason> OnSetup { get; set; }
        GameMode GameMode { get; }
        void SetGameMode(GameMode gameMode);
        AdventureRoundData CreateRoundData(TurnStyle turnStyle);
        void Deserialize(SerializedAdventureState state);
    }

    // Creates a map entity on the server; its validator tells where an entity may stand.
    public class CreateAdventureMapEntityCommand : Fennelia.Networking.Commands.ICommandContainer
    {
        public class Request : SongsOfConquest.Common.Gamestate.RecordedRequest
        {
            public ushort Type;
            public Vector2Int Position;
            public int[] Arguments;

            public Request(ushort type, Vector2Int position, int a, int b, int c, int d)
            {
                Type = type;
                Position = position;
                Arguments = new[] { a, b, c, d };
            }
        }

        public class RequestValidator
        {
            public static bool IsWalkableTerrain(int teamId, IServerAdventureFacade facade, Vector2Int position)
            {
                return facade.Level.IsValidMoveDestination(teamId, position);
            }
        }
    }
}

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public enum CommanderSpawnPointType
    {
        MapPlacedCommander,
        StartingCommander
    }

    // A place on the map where a team's commander enters the game.
    public class CommanderSpawnPoint
    {
        public CommanderSpawnPointType Type;
        public int TeamId;
        public Vector2Int Position;
        public CommanderReference CommanderReference;
    }

    // A commander created for the start of the game, with the troops and artifacts it brings along.
    public class CommanderPayload
    {
        public ICommanderState commander;
        public List<ITroopState> troops = new List<ITroopState>();
        public List<IArtifactState> artifacts = new List<IArtifactState>();
    }
}
