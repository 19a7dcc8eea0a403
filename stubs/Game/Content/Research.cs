// Stand-in for the game's research and HUD game actions: research definitions, stacks and categories, and the HUD action signals.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Research;
using UnityEngine;

namespace SongsOfConquest.Common.Research
{
    public class ResearchRequirements
    {
        public Cost Cost = new Cost();
    }

    public class ResearchDefinition
    {
        public ResearchTypes ResearchType;
        public Fennelia.Utilities.ContentProfileType ContentProfile;
        public ResearchRequirements Requirements = new ResearchRequirements();
        public List<BacteriaDefinitionReference> Bacterias = new List<BacteriaDefinitionReference>();
    }

    public interface IResearchLookup
    {
        ResearchDefinition GetDefinition(ResearchTypes type);
    }

    // The research known to the game: empty until something adds to it.
    public class ResearchLookup : IResearchLookup
    {
        private readonly List<ResearchDefinition> _definitions = new List<ResearchDefinition>();

        public void Add(ResearchDefinition definition)
        {
            _definitions.Add(definition);
        }

        public ResearchDefinition GetDefinition(ResearchTypes type)
        {
            return _definitions.FirstOrDefault(x => x.ResearchType == type);
        }
    }
}

namespace SongsOfConquest.Common.GameActions
{
    // A column of research: its definitions from first to last.
    public class ResearchStack
    {
        public string NameKey;
        public string DescriptionKey;
        public Sprite Icon;
        public List<ResearchDefinition> Definitions = new List<ResearchDefinition>();
    }

    public class ResearchCategory
    {
        public string LocalizationKey;
        public Sprite Icon;
        public string buySoundKey;
        public List<ResearchStack> Stacks = new List<ResearchStack>();
    }

    public enum HUDActionType
    {
        EndTurn,
        Cancel,
        Recapture,
        ManageDefence,
        PurchaseWielder,
        ToggleRazeOccupy,
    }

    // An action a commander can take from its sheet; running it is recorded and calls what the start set.
    public interface IGameAction
    {
        int ActionHUDIndex { get; }
        string NameKey { get; }
        bool RequiresConfirmation { get; }
        string RequiresConfirmationHeaderKey { get; }
        string RequiresConfirmationDescriptionKey { get; }
        void Execute();
    }

    public class GameAction : IGameAction
    {
        public int ActionHUDIndex { get; set; }
        public string NameKey { get; set; }
        public bool RequiresConfirmation { get; set; }
        public string RequiresConfirmationHeaderKey { get; set; }
        public string RequiresConfirmationDescriptionKey { get; set; }
        public Action OnExecute { get; set; }
        public int TimesExecuted { get; private set; }

        public void Execute()
        {
            TimesExecuted++;
            OnExecute?.Invoke();
        }
    }

    public class BuildOnBuildSiteAction
    {
        public int BuildingBlueprintId;
        public Func<bool> CanExecuteCheck;

        public bool CanExecute()
        {
            return CanExecuteCheck == null || CanExecuteCheck();
        }
    }

    // The HUD's signals: plain settable actions that HUD parts raise and listen to.
    public interface IHUDActionSignals
    {
        Action<TradeInitiatedPayload> OnTradeInitiated { get; set; }
        Action TryToggleEndTurn { get; set; }
        Action<bool> TrySetEndTurnReady { get; set; }
        Action<int> OnOpenResearchMenu { get; set; }
        Action OnOpenMarketplace { get; set; }
        Action<bool> OnToggleInventory { get; set; }
        Action<bool> OnToggleSpellbook { get; set; }
        Action<bool> OnKingdomInfoHUDGamepadSelectionActive { get; set; }
        Action<string, int> ShowCommanderNotification { get; set; }
        Action OnShowHud { get; set; }
        Action OnHideHud { get; set; }
        Action<int, bool> OnHoverTown { get; set; }
        Action<int, bool> OnHoverWielder { get; set; }
        Action OnTogglePurchaseWielder { get; set; }
        Action OnManageDefence { get; set; }
        Action<IMapEntity> OnToggleRazeOccupy { get; set; }
        Action OnMoveToDestination { get; set; }
        Action OnNonAggressionPing { get; set; }
        Action OnNotificationEntrySelected { get; set; }
        Action OnCenterSelection { get; set; }
        Action OnTeamQueueGotCancel { get; set; }
    }

    public class HUDActionSignals : IHUDActionSignals
    {
        public Action<TradeInitiatedPayload> OnTradeInitiated { get; set; }
        public Action TryToggleEndTurn { get; set; }
        public Action<bool> TrySetEndTurnReady { get; set; }
        public Action<int> OnOpenResearchMenu { get; set; }
        public Action OnOpenMarketplace { get; set; }
        public Action<bool> OnToggleInventory { get; set; }
        public Action<bool> OnToggleSpellbook { get; set; }
        public Action<bool> OnKingdomInfoHUDGamepadSelectionActive { get; set; }
        public Action<string, int> ShowCommanderNotification { get; set; }
        public Action OnShowHud { get; set; }
        public Action OnHideHud { get; set; }
        public Action<int, bool> OnHoverTown { get; set; }
        public Action<int, bool> OnHoverWielder { get; set; }
        public Action OnTogglePurchaseWielder { get; set; }
        public Action OnManageDefence { get; set; }
        public Action<IMapEntity> OnToggleRazeOccupy { get; set; }
        public Action OnMoveToDestination { get; set; }
        public Action OnNonAggressionPing { get; set; }
        public Action OnNotificationEntrySelected { get; set; }
        public Action OnCenterSelection { get; set; }
        public Action OnTeamQueueGotCancel { get; set; }
    }
}

namespace SongsOfConquest.Common.Research
{
    // The research asset the codex is handed; the codex pages read research from the buildings themselves.
    public class ResearchManifest : UnityEngine.ScriptableObject
    {
    }
}
