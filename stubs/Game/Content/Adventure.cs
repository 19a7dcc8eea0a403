// Stand-in for the game's adventure rules data: game results, random events with their requirements and rewards, and fight-or-flight join types.
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;

namespace SongsOfConquest.Common.Adventure
{
    // How an adventure ended for the partnership that won it.
    public class AdventureGameResult
    {
        public int WinningPartnershipId = -1;
        public string CustomText;
    }

    public class RandomEventReference
    {
        public string UniqueName;
    }

    // A random event that happened: which one, to whom, and the seed its rewards were rolled with.
    public class RandomEventResult
    {
        public RandomEventReference EventReference;
        public int TeamId;
        public int RecipientId;
        public BacteriaOwnerType RecipientType;
        public int EventSeed;
    }

    public enum RandomEventRequirementType
    {
        AdventureTurn,
        AdventureTimeProgressed,
        Difficulty,
        HasEntity,
        DoesNotHaveEntity,
        Procgen,
        RandomEventHappened,
        RandomEventHappenedThisSession,
        RecipientHasArtifact,
        RecipientDoesNotHaveArtifact,
        RecipientHasUnit,
        RecipientDoesNotHaveUnit,
        RecipientHasUnitUpgrade,
        RecipientDoesNotHaveUnitUpgrade,
        ResourceReceived,
        ResourceReceivedThisGame,
        TeamsRemainingCount,
    }

    public enum RandomEventRecipient
    {
        None,
        RecipientHasArtifact,
        RecipientDoesNotHaveArtifact,
        RecipientHasArtifactEquipped,
        RecipientDoesNotHaveArtifactEquipped,
        RecipientHasArtifactInInventory,
        RecipientDoesNotHaveArtifactInInventory,
        RecipientHasBacteria,
        RecipientDoesNotHaveBacteria,
        RecipientHasChampion,
        RecipientDoesNotHaveChampion,
        RecipientRulesChampion,
        RecipientHasSkillLevel,
        RecipientDoesNotHaveSkillLevel,
        RecipientHasSkillPoints,
        RecipientHasUnitCount,
        RecipientHasUnitWithUpgrade,
        RecipientStealthed,
        RecipientNotStealthed,
    }

    public enum RandomEventRequirementEvaluationType
    {
    }

    public class RandomEventRequirement
    {
        public RandomEventRequirementType RequirementType;
        public int Value;
        public ResourceType ResourceType;
        public MapEntityType EntityType;
        public ArtifactTypes ArtifactType;
        public int FactionIndex;
        public int UnitIndex;
    }

    public interface IRandomEventDefinition
    {
        string UniqueName { get; }
        string Type { get; }
        string NameKey { get; }
        string DescriptionKey { get; }
        string EventChainNameKey { get; }
        float ChanceOfHappening { get; }
        RandomEventRecipient EventRecipient { get; }
        int RecipientValue { get; }
        ArtifactTypes RecipientArtifactType { get; }
        int RecipientFactionIndex { get; }
        int RecipientUnitIndex { get; }
        TroopUpgradeType RecipientTroopUpgradeType { get; }
        RandomEventRequirementEvaluationType RequirementEvaluationType { get; }
        List<RandomEventRequirement> Requirements { get; }
        RewardDefinition Reward { get; }
        PenaltyDefinition Penalty { get; }
    }

    // A plain random event definition: its values are set by whoever creates it.
    public class RandomEventDefinition : IRandomEventDefinition
    {
        public RandomEventDefinition(string uniqueName, int factionIndex = -1)
        {
            UniqueName = uniqueName;
            FactionIndex = factionIndex;
        }

        public string UniqueName { get; }
        public int FactionIndex { get; }
        public string Type { get; set; }
        public string NameKey { get; set; }
        public string DescriptionKey { get; set; }
        public string EventChainNameKey { get; set; }
        public float ChanceOfHappening { get; set; }
        public RandomEventRecipient EventRecipient { get; set; }
        public int RecipientValue { get; set; }
        public ArtifactTypes RecipientArtifactType { get; set; }
        public int RecipientFactionIndex { get; set; }
        public int RecipientUnitIndex { get; set; }
        public TroopUpgradeType RecipientTroopUpgradeType { get; set; }
        public RandomEventRequirementEvaluationType RequirementEvaluationType { get; set; }
        public List<RandomEventRequirement> Requirements { get; } = new List<RandomEventRequirement>();
        public RewardDefinition Reward { get; set; } = new RewardDefinition();
        public PenaltyDefinition Penalty { get; set; } = new PenaltyDefinition();
    }

    public interface IRandomEventsManager
    {
        List<IRandomEventDefinition> GetAllRandomEvents();
        List<IRandomEventDefinition> GetAllRandomEventsFromFaction(FactionTypes faction);
        IRandomEventDefinition GetEvent(RandomEventReference reference, MapFormat map);
    }

    // The random events known to the game: empty until something adds to it.
    public class RandomEventsManager : IRandomEventsManager
    {
        private readonly List<RandomEventDefinition> _events = new List<RandomEventDefinition>();

        public void Add(RandomEventDefinition definition)
        {
            _events.Add(definition);
        }

        public List<IRandomEventDefinition> GetAllRandomEvents()
        {
            return _events.Cast<IRandomEventDefinition>().ToList();
        }

        public List<IRandomEventDefinition> GetAllRandomEventsFromFaction(FactionTypes faction)
        {
            return _events.Where(x => x.FactionIndex == (int)faction).Cast<IRandomEventDefinition>().ToList();
        }

        public IRandomEventDefinition GetEvent(RandomEventReference reference, MapFormat map)
        {
            return _events.FirstOrDefault(x => x.UniqueName == reference?.UniqueName);
        }
    }
}

namespace SongsOfConquest.Common.Adventure
{
    public enum TriggerType
    {
        MessageTrigger,
        DialogueTrigger,
        RewardTrigger,
        PenaltyTrigger,
        ChangeCampaignState,
    }

    public enum MessageTriggerType
    {
        StoryText,
        LetterboxStoryText,
        HintPopup,
        PickupAndWin,
    }

    // The message a message trigger shows: its texts and sound, how it is shown, and where the camera looks.
    public class MessageTriggerData
    {
        public MessageTriggerType Type;
        public string HeaderKey = "";
        public string BodyKey = "";
        public string SoundKey;
        public bool FocusOnCommander;
        public bool FocusOnPosition;
        public UnityEngine.Vector2Int FocusPosition;
        public Entities.Adventure.CameraFocusPointType TargetDistance;
        public UnityEngine.Vector2 PanningOffset;
        public float PanningSpeed;
    }

    // What a map trigger does when it fires.
    public class TriggerData
    {
        public TriggerType Type;
        public MessageTriggerData MessageData;
        public Dialogue.DialogueDefinition DialogueDefinition;
        public RewardDefinition Reward;
        public PenaltyDefinition Penalty;
    }
}

namespace SongsOfConquest.Common.Adventure.FightOrFlight
{
    public enum HostileJoinType
    {
        Honorable,
        Dishonorable,
        Necromancy,
        Party,
        Reward,
        WantsToQuest,
    }
}

namespace SongsOfConquest.Common.Adventure.UpdateMapSettingsCommand
{
    // How a map-setting command changes its setting.
    public enum ChangeType
    {
        Value,
    }
}
