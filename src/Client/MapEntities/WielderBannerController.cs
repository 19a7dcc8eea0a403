/*
 * Shows one of several banner objects according to a commander's total troop value, but only while
 * the synced sprite animator plays its idle clip. It recomputes on the animator's OnChanged event
 * and on troop updates for this commander. Troop updates for other commanders are ignored.
 */
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class WielderBannerController : MonoBehaviour
    {
        [SerializeField]
        private SpriteAnimator _animatorToSyncWith;

        [SerializeField]
        private GameObject[] _banners;

        /// <summary>
        /// No array index equals -1, so passing this to UpdateWithArmySize hides every banner.
        /// </summary>
        private const int NoBannerVisibleArmySize = -1;

        private int _commanderId;

        private IClientAdventureFacade _adventureFacade;

        private IFactionLookup _factionLookup;

        private void Awake()
        {
            // Shows banner 0 before injection runs.
            UpdateWithArmySize(0);
        }

        [Inject]
        public void Initialize(
            ICommanderState commanderState,
            IClientAdventureFacade adventureFacade,
            IFactionLookup factionLookup)
        {
            _commanderId = commanderState.Id;
            _adventureFacade = adventureFacade;
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsUpdate;
            _factionLookup = factionLookup;
            _animatorToSyncWith.OnChanged += UpdateState;
            UpdateState();
        }

        private void OnDestroy()
        {
            if (_adventureFacade != null)
            {
                _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsUpdate;
            }

            if (_animatorToSyncWith != default)
            {
                _animatorToSyncWith.OnChanged -= UpdateState;
            }
        }

        private void HandleTroopsUpdate(OnTroopsUpdatedPayload payload)
        {
            if (payload.ParentId == _commanderId)
            {
                UpdateState();
            }
        }

        private void UpdateState()
        {
            int banner = NoBannerVisibleArmySize;

            // Any clip other than idle, compared case-insensitively, hides all banners.
            if (string.Equals(_animatorToSyncWith.CurrentClipName, "idle",
                System.StringComparison.OrdinalIgnoreCase))
            {
                int armyValue = CalculateArmyValue();

                // The thresholds are strict: exactly 30000 gives banner 1, exactly 15000 gives
                // banner 0, and 20000 gives banner 1.
                if (armyValue > 30000)
                {
                    banner = 2;
                }
                else if (armyValue > 15000)
                {
                    banner = 1;
                }
                else
                {
                    banner = 0;
                }
            }

            UpdateWithArmySize(banner);
        }

        /// <summary>
        /// The parameter is a banner index, and only the banner at that position is active. An
        /// index past the end of the array shows none.
        /// </summary>
        private void UpdateWithArmySize(int armySize)
        {
            for (int i = 0; i < _banners.Length; ++i)
            {
                _banners[i].SetActive(armySize == i);
            }
        }

        /// <summary>
        /// Sums GetTroopValue over the commander's troops, using each troop's reference and stack
        /// size. A commander with no troops gets 0 and so banner 0.
        /// </summary>
        private int CalculateArmyValue()
        {
            return _adventureFacade.Troops.GetForCommander(_commanderId)
                .Sum(troop => _factionLookup.GetTroopValue(
                    troop.Reference,
                    troop.Stats.Size));
        }
    }
}
