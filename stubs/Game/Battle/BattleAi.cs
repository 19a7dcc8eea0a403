// Stand-in for the game's battle AI: on the turn of a computer-controlled side, its troop walks towards the nearest enemy, strikes it once in reach and ends the turn.
using System.Linq;
using SongsOfConquest.Common.Ai;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    using SongsOfConquest.Common.Battle;

    public class InMemoryBattleAi : ITickable
    {
        // The AI thinks for a moment before it acts, so its troop's turn shows first.
        private const float ThinkTime = 1f;

        private readonly InMemoryClientBattle _client;
        private IBattleTroopState _troop;
        private int _round;
        private float _turnStart;

        public InMemoryBattleAi(InMemoryClientBattle client)
        {
            _client = client;
        }

        public void Tick()
        {
            InMemoryBattle battle = _client.Battle;
            IBattleTroopState troop = battle.Current;
            if (!_client.IsReady || !battle.IsBattleActive || troop == null || battle.GetTeam(troop.TeamId)?.AiMode == AiMode.None)
            {
                _troop = null;
                return;
            }
            if (_troop != troop || _round != battle.Round)
            {
                _troop = troop;
                _round = battle.Round;
                _turnStart = Time.time;
                return;
            }
            if (Time.time - _turnStart < ThinkTime)
            {
                return;
            }
            Act(troop);
            _troop = null;
            if (battle.IsBattleActive)
            {
                battle.EndTurn();
                _client.OnQueueChanged?.Invoke();
            }
        }

        private void Act(IBattleTroopState troop)
        {
            IBattleTroopState target = _client.Battle.GetAllEnemiesOf(troop.TeamId)
                .OrderBy(e => Mathf.Max(Mathf.Abs(e.Position.x - troop.Position.x), Mathf.Abs(e.Position.y - troop.Position.y))).FirstOrDefault();
            if (target == null)
            {
                return;
            }
            if (!_client.CanAttack(troop.Id, target.Position))
            {
                var path = _client.GetPathToFirstMeleeAttackPosition(troop, target.Position).ToArray();
                Vector2Int destination = path[Mathf.Min(troop.MovesLeft, path.Length - 1)].point.ToVector2Int();
                _client.Move(troop.Id, destination);
            }
            if (_client.CanAttack(troop.Id, target.Position))
            {
                _client.Attack(troop.Id, target.Position);
            }
        }
    }
}
