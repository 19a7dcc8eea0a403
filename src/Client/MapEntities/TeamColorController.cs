using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// Something that takes on a team colour, given as the team's colour index (-1 for none).
    /// </summary>
    public interface ITeamColorNode
    {
        int Color { get; set; }
    }

    /// <summary>
    /// The colour indices of the teams in the order they are dealt out.
    /// </summary>
    public static class TeamColorType
    {
        public const int Team1 = 0;
        public const int Team3 = 2;
    }

    /// <summary>
    /// Holds the team colour of an object and passes it on to every team colour node below it,
    /// including the ones added later, which get it when it is next set or on Start.
    /// </summary>
    public class TeamColorController : MonoBehaviour
    {
        public enum TeamColor
        {
            Unset = -1
        }

        [SerializeField] private int _color = (int)TeamColor.Unset;

        public int Color
        {
            get => _color;
            set
            {
                _color = value;
                Apply();
            }
        }

        /// <summary>
        /// A faction's own colour is the one with its faction index; factions that are not
        /// applicable leave the colour unset.
        /// </summary>
        public void SetFactionColor(FactionTypes faction)
        {
            Color = faction == FactionTypes.NotApplicable || faction == FactionTypes.None ? (int)TeamColor.Unset : (int)faction;
        }

        // A team's colour; none for a neutral team or no team.
        public static int ColorOf(ITeamState team)
        {
            return team == null || team.GetIsNeutral() ? (int)TeamColor.Unset : team.Color;
        }

        private void Start()
        {
            Apply();
        }

        private void Apply()
        {
            foreach (ITeamColorNode node in GetComponentsInChildren<ITeamColorNode>(true))
            {
                node.Color = _color;
            }
        }
    }

    /// <summary>
    /// Tints the graphic on its object with the primary colour of its team colour; the neutral
    /// colour is used for -1. Without a colour manifest it only keeps the index.
    /// </summary>
    public class TeamColorUINode : MonoBehaviour, ITeamColorNode
    {
        [InjectOptional] private ITeamColorManifest _teamColorManifest;

        private int _color = -1;

        public int Color
        {
            get => _color;
            set
            {
                _color = value;
                Apply();
            }
        }

        private void Start()
        {
            Apply();
        }

        private void Apply()
        {
            Graphic graphic = GetComponent<Graphic>();
            if (graphic == null || _teamColorManifest == null)
            {
                return;
            }

            TeamColors colors = _color < 0 ? _teamColorManifest.NeutralColor : _teamColorManifest.GetTeamColor(_color);
            if (colors != null)
            {
                Color primary = colors.Primary;
                graphic.color = new Color(primary.r, primary.g, primary.b, graphic.color.a);
            }
        }
    }

    /// <summary>
    /// Gives the team colour controller on its object the colour of the team that has claimed its
    /// map object, following each new claim.
    /// </summary>
    public class ClaimedTeamColor : MonoBehaviour
    {
        [InjectOptional] private IMapEntity _mapEntity;
        [InjectOptional] private IClientAdventureFacade _adventureFacade;
        private IClaimableComponent _claimableComponent;

        [Inject]
        public void Initialize()
        {
            _claimableComponent = _adventureFacade == null || _mapEntity == null ? null : _adventureFacade.MapEntities.GetComponentOf<IClaimableComponent>(_mapEntity);
            if (_claimableComponent != null)
            {
                _claimableComponent.OnClaimedTeamSet += HandleClaimedTeamSet;
                HandleClaimedTeamSet(_claimableComponent.ClaimedTeamId);
            }
        }

        private void OnDestroy()
        {
            if (_claimableComponent != null)
            {
                _claimableComponent.OnClaimedTeamSet -= HandleClaimedTeamSet;
            }
        }

        private void HandleClaimedTeamSet(int teamId)
        {
            GetComponent<TeamColorController>().Color = TeamColorController.ColorOf(_adventureFacade.Teams.Get(teamId));
        }
    }
}
