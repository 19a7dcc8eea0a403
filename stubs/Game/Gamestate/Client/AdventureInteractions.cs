// Stand-in for the game's adventure action layer on the client: when a local commander's move ends at a map entity, it hands the interaction to the client's openers (recruitment, artifact market, build and claim menus, world popups, whose answer goes to the game) or claims the entity, as the game does.
using System;
using System.Collections.Generic;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Client.Gamestate
{
    public class AdventureInteractionHandler : IInitializable, IDisposable
    {
        private readonly IClientAdventureFacade _facade;
        private readonly AdventureMenuSystem _menuSystem;
        private readonly IClientCommandProcessor _commandProcessor;

        public AdventureInteractionHandler(IClientAdventureFacade facade, AdventureMenuSystem menuSystem, IClientCommandProcessor commandProcessor)
        {
            _facade = facade;
            _menuSystem = menuSystem;
            _commandProcessor = commandProcessor;
        }

        public void Initialize()
        {
            _facade.Commands.OnInteractionResult += HandleInteractionResult;
        }

        public void Dispose()
        {
            _facade.Commands.OnInteractionResult -= HandleInteractionResult;
        }

        // Only the local team's commanders open menus here; the others' interactions are their clients' (or AI's).
        private void HandleInteractionResult((int commanderId, int nodeId) result)
        {
            ICommanderState commander = _facade.Commanders.Get(result.commanderId);
            IMapEntity entity = _facade.MapEntities.Get(result.nodeId);
            if (commander == null || entity == null || commander.TeamId != _facade.Teams.LocalTeamInControlId)
            {
                return;
            }

            if (entity.TryGetComponent(out WorldPopupComponent popup))
            {
                ShowWorldPopup(popup, entity.Id, commander);
                return;
            }
            int owner = _facade.MapEntities.GetOwningTeamId(entity.Id);
            bool claimable = entity.TryGetComponent(out IClaimableComponent _);
            if (entity.TryGetComponent(out IArtifactMarketComponent _))
            {
                _menuSystem.ShowArtifactMarketMenu(entity.Id, commander.Id);
                return;
            }
            // The claims the game offers for the entity's kind, as the town's siege toggle asks for them.
            var actions = new List<ClaimMapEntityAction>();
            FinalizeBattleUtility.GetActionsForCategory(entity.Category, actions, false, false);
            if (claimable && owner >= 0 && owner != commander.TeamId && !actions.Contains(ClaimMapEntityAction.Claim))
            {
                _menuSystem.ShowClaimMenu(entity.Id, commander.Id, actions.ToArray());
                return;
            }
            // An unowned entity, or another team's of a kind that is claimed outright (a mill), is claimed on arrival, and then serves its new owner.
            if (claimable && owner != commander.TeamId)
            {
                _commandProcessor.SendRequest(new ClaimMapEntityCommand.Request(commander.Id, entity.Id, ClaimMapEntityAction.Claim));
            }
            if (entity.TryGetComponent(out IIsBuildSiteComponent _))
            {
                _menuSystem.ShowBuildMenu(entity.Id);
            }
            else if (entity.TryGetComponent(out IRecruitmentPoolComponent pool))
            {
                _menuSystem.PurchaseTroopToWielder(pool, commander.Id, TroopParentType.Commander);
            }
        }

        // The map object's popup; the answer picked (none when cancelled) goes to the game. A message or a hint leaves the map input and the
        // HUD to its caller, which gives them back once it is closed.
        private void ShowWorldPopup(WorldPopupComponent popup, int entityId, ICommanderState commander)
        {
            void Answer(int answer) => _facade.Commands.AnswerWorldPopup(commander.Id, entityId, answer);
            switch (popup.Kind)
            {
                case WorldPopupKind.Choice:
                    _menuSystem.ShowWorldMenu(entityId, commander, popup.Header, popup.Body, popup.Answers).Wait(result => Answer(result.Item1));
                    break;
                case WorldPopupKind.Confirm:
                    _menuSystem.ShowConfirmWorldMenu(entityId, popup.Header, popup.Body, popup.Cost).Wait(result => Answer(result.Item1 ? 0 : -1));
                    break;
                case WorldPopupKind.CustomMessage:
                    _menuSystem.ShowCustomMessageMenu(popup.Header, popup.Body, popup.Answers[0], popup.Answers[1], null, () => Answer(0)).Wait(_menuSystem.ResetCameraFocus);
                    break;
                case WorldPopupKind.Hint:
                    _menuSystem.ShowHintPopup(popup.Header, popup.Body, null, default).Wait(_menuSystem.ResetCameraFocus);
                    break;
                case WorldPopupKind.Teleport:
                    _menuSystem.ShowTeleportMenu(popup.Destinations.ToArray(), entityId).Wait(result => Answer(result.wasCanceled ? -1 : result.teleportChoiceIndex));
                    break;
            }
        }
    }
}
