/*
 * Fills a post-battle commander card for battle-only games with the portrait, faction frame, team
 * colour, commander name and owning player's name, then styles it for victory or defeat.
 * SetupCommander first resets the colours and hides every outcome element, so calling it again on
 * the same card does not carry over an earlier defeat styling.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BattleOnlyPostBattleCommander : MonoBehaviour
{
    [SerializeField]
    private Image _commaderPortraitImage;
    [SerializeField]
    private Image _frame;
    [SerializeField]
    private Image _defeatBackground;
    [SerializeField]
    private GameObject _defeatDetails;
    [SerializeField]
    private GameObject _victoryDetails;
    [SerializeField]
    private TeamColorController _teamColorController;
    [SerializeField]
    private Color _defeatPortraitColor;
    [SerializeField]
    private Color _defeatFrameColor;
    [SerializeField]
    private UITextMesh _playerNameText;
    [SerializeField]
    private UITextMesh _wielderNameText;
    [Inject]
    private IWielderLookup _wielderLookup;
    [Inject]
    private IFactionLookup _factionLookup;
    [Inject]
    private ILocalizationHandler _localizationHandler;
    [Inject]
    private ILavaNetManager _lavaNetManager;
    
    public void SetupCommander(ICommanderState commander, bool isAttacker, bool isVictory)
    {
        var wielderDef = _wielderLookup.Get(commander.Reference);
        var factionVisualization = _factionLookup.GetFactionVisualDefinition(commander.TeamFactionIndex);
        
        _commaderPortraitImage.color = Color.white;
        _frame.color = Color.white;
        _defeatBackground.gameObject.SetActive(false);
        _defeatDetails.SetActive(false);
        _victoryDetails.SetActive(false);
        
        // The portrait loads asynchronously. Its sprite is set and sized in the callback, which
        // can run after this method has returned and the rest of the card is filled.
        wielderDef.LoadPortrait(CommanderPortraitType.HalfBody)
            .Wait(x =>
            {
                _commaderPortraitImage.sprite = x;
                CommanderHUDPortrait.SetupLargePortrait(_commaderPortraitImage);
            });
        // Uses frame 0 of the faction's commander frames; SetNativeSize makes the image rect match
        // the sprite.
        _frame.sprite = factionVisualization.WielderFrames.GetCommanderFrame(0);
        _frame.SetNativeSize();
        // Attackers get the Team1 colour and defenders get Team3.
        _teamColorController.Color = isAttacker ? TeamColorType.Team1 : TeamColorType.Team3;
        _wielderNameText.Text = _localizationHandler.GetText(wielderDef.NameKey);
        // The player name comes from the battle-only lobby facade in the current game's client
        // context, looked up by the commander's team id.
        var networkTeam = _lavaNetManager.currentGame.client.Context.GetInstance<ICommonBattleOnlyLobbyFacade>()
            .GetNetworkTeam(commander.TeamId);
        _playerNameText.Text = networkTeam.Name;

        if (isVictory)
        {
            _victoryDetails.SetActive(true);
        }
        else
        {
            _defeatDetails.SetActive(true);
            _defeatBackground.gameObject.SetActive(true);
            // Defeat tints the portrait and frame with the serialized colours; victory keeps the
            // white set by the reset.
            _commaderPortraitImage.color = _defeatPortraitColor;
            _frame.color = _defeatFrameColor;
        }
    }
}
