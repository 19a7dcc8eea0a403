/*
 * Shows or hides the addon visuals under this object according to whether a team owns each node's
 * addon. The team comes from the map entity's claimable component, else its team component, or
 * from the injected commander state when there is no map entity. Initialize applies visibility
 * once without animation, and each later change of the claiming team reapplies it with animation.
 * OwnsAddon is handed to every IAddonNode as a callback, so each node checks only its own addon.
 */
using SongsOfConquest.Addons;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
	[ExecuteInEditMode]
	public class AddonController : MonoBehaviour
	{
		[Inject(Optional = true)] private IMapEntity _mapEntity;
		[Inject(Optional = true)] private ICommanderState _commanderState;
		[Inject] private IClientAdventureFacade _facade;

		private IClaimableComponent _claimableComponent;
		private ITeamComponent _teamComponent;

		[Inject]
		public void Initialize()
		{
			if (_mapEntity != null)
			{
				if (_mapEntity.TryGetComponent(out _claimableComponent))
				{
					_claimableComponent.OnClaimedTeamSet += HandleClaimedTeamSet;
				}
				else
				{
					// The team component is looked up only when the entity has no claimable
					// component.
					_mapEntity.TryGetComponent(out _teamComponent);
				}
			}

			HandleChanges(false);
		}

		private void HandleClaimedTeamSet(int obj)
		{
			HandleChanges(true);
		}

		protected virtual void HandleChanges(bool shouldAnimate)
		{
			// Nothing updates unless the team can be found: from the claim, a team component or the
			// commander state.
			if (_teamComponent == null && _claimableComponent == null && _commanderState == null)
			{
				return;
			}

			// Nodes are collected on every call; without includeInactive, nodes on inactive
			// objects are not found.
			var nodes = gameObject.GetComponentsInChildren<IAddonNode>();
			foreach (var node in nodes)
			{
				node.UpdateAddon(OwnsAddon, shouldAnimate);
			}
		}

		private int GetTeamId()
		{
			// A claim's team takes priority over the team component; without a map entity the
			// commander state's team is used.
			return _mapEntity != null ? (_claimableComponent?.TeamId ?? _teamComponent.TeamId) : _commanderState.TeamId;
		}

		private bool OwnsAddon(Addon addon)
		{
			return _facade.Teams.DoesTeamOwnAddon(GetTeamId(), addon);
		}

		private void OnDestroy()
		{
			if (_claimableComponent != null)
			{
				_claimableComponent.OnClaimedTeamSet -= HandleClaimedTeamSet;
			}
		}
	}
}
