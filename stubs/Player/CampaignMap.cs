// Stand-in for the campaign map scene's art: a mission node per map of the campaign, the open ones joined by dotted lines; clicking an open node shows its mission in the information panel.
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using Zenject;

namespace EnginePlayer
{
    public class CampaignMapNodes : MonoBehaviour
    {
        [SerializeField] private UIButton _nodePrefab;
        [SerializeField] private CampaignMapDottedLine _linePrefab;

        [Inject] private ICampaignDefinition _campaign;
        [Inject] private CampaignState _state;
        [Inject] private ICampaignMapSelectedInformationView _informationView;
        [Inject] private AdventureMapProvider _maps;
        [Inject] private IClientSettings _clientSettings;
        [Inject] private Fennelia.Sound.ISoundManager _soundManager;

        private ICampaignMapDefinition _selected;

        private void Start()
        {
            // A difficulty picked in the panel is the campaign's from now on, and the mission shows again with its map for it.
            _informationView.OnDifficultyChanged = difficulty =>
            {
                _state.Difficulty = difficulty;
                Select(_selected);
            };
            RectTransform previous = null;
            foreach (ICampaignMapDefinition map in _campaign.Maps)
            {
                UIButton node = Instantiate(_nodePrefab, transform);
                node.name = map.Identifier;
                node.Text = map.DisplayName;
                node.Active = true;
                // The missions stand in a row from left to right.
                node.AnchoredPosition = new Vector2(300f * _campaign.Maps.IndexOf(map), 0f);
                node.Interactable = _state.GetLevel(map)?.IsLocked == false || _clientSettings.Cheats.UnlockAllCampaignMaps;
                node.OnClicked += () => Select(map);
                // The path leads on from the mission before to each open one.
                if (previous != null && node.Interactable)
                {
                    Instantiate(_linePrefab, transform).Setup(previous, (RectTransform)node.transform, 0, true, _soundManager);
                }
                previous = (RectTransform)node.transform;
            }
        }

        private void Select(ICampaignMapDefinition map)
        {
            _selected = map;
            CampaignDifficulty[] difficulties = map.Paths.GetAllDifficulties();
            MapProviderData data = _campaign.GetProviderData(map, System.Array.IndexOf(difficulties, _state.Difficulty) >= 0 ? _state.Difficulty : difficulties[0]);
            _informationView.Show(map, _maps.GetFormat(data), data.path);
        }
    }
}
