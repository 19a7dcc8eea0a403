using SongsOfConquest.Client.Battle.Menu;
using SongsOfConquest.Client.Battle.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.HUD
{
    /// <summary>
    /// Binds the battle HUD: the HUD state handler, one spells HUD for each side, the start
    /// popup, shown once the scene has loaded, and the tooltips.
    /// </summary>
    public class BattleHUDInstaller : MonoInstaller<BattleHUDInstaller>
    {
        [SerializeField] private SpellsHUD.Settings _attackerSpellsHUD = new SpellsHUD.Settings { IsAttacker = true };
        [SerializeField] private SpellsHUD.Settings _defenderSpellsHUD = new SpellsHUD.Settings();
        [SerializeField] private BattleStatePopup _statePopup;
        [SerializeField] private SongsOfConquest.Common.Details.DetailsComponentManifest _detailsComponentManifest;
        [SerializeField] private SongsOfConquest.Client.Menu.MenuIconManifest _menuIconManifest;
        [SerializeField] private SongsOfConquest.Client.Menu.Utils.MenuFactoryCollectionSettings _menuFactorySettings;

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<BattleHUDStateHandler>().AsSingle();
            Container.BindInterfacesTo<SpellsHUD>().AsCached().WithArguments(_attackerSpellsHUD);
            Container.BindInterfacesTo<SpellsHUD>().AsCached().WithArguments(_defenderSpellsHUD);
            Container.BindInterfacesTo<BattleStartPopupOpener>().AsSingle().WithArguments(_statePopup);
            // The battle's tooltips, drawn by the details drawer.
            SongsOfConquest.Common.Details.DetailsDrawer.Install(Container, _detailsComponentManifest, _menuIconManifest, _menuFactorySettings);
            Container.BindInterfacesTo<SongsOfConquest.Client.Menu.Tooltip.TooltipManager>().AsSingle();
        }
    }
}
