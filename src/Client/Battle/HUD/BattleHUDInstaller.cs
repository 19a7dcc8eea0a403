using SongsOfConquest.Client.Battle.Menu;
using SongsOfConquest.Client.Battle.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.HUD
{
    /// <summary>
    /// Binds the battle HUD: the HUD state handler, one spells HUD for each side and the start
    /// popup, shown once the scene has loaded.
    /// </summary>
    public class BattleHUDInstaller : MonoInstaller<BattleHUDInstaller>
    {
        [SerializeField] private SpellsHUD.Settings _attackerSpellsHUD = new SpellsHUD.Settings { IsAttacker = true };
        [SerializeField] private SpellsHUD.Settings _defenderSpellsHUD = new SpellsHUD.Settings();
        [SerializeField] private BattleStatePopup _statePopup;

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<BattleHUDStateHandler>().AsSingle();
            Container.BindInterfacesTo<SpellsHUD>().AsCached().WithArguments(_attackerSpellsHUD);
            Container.BindInterfacesTo<SpellsHUD>().AsCached().WithArguments(_defenderSpellsHUD);
            Container.BindInterfacesTo<BattleStartPopupOpener>().AsSingle().WithArguments(_statePopup);
        }
    }
}
