using SongsOfConquest.Client.Battle.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.HUD
{
    /// <summary>
    /// Binds the battle HUD: the HUD state handler and one spells HUD for each side.
    /// </summary>
    public class BattleHUDInstaller : MonoInstaller<BattleHUDInstaller>
    {
        [SerializeField] private SpellsHUD.Settings _attackerSpellsHUD = new SpellsHUD.Settings { IsAttacker = true };
        [SerializeField] private SpellsHUD.Settings _defenderSpellsHUD = new SpellsHUD.Settings();

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<BattleHUDStateHandler>().AsSingle();
            Container.BindInterfacesTo<SpellsHUD>().AsCached().WithArguments(_attackerSpellsHUD);
            Container.BindInterfacesTo<SpellsHUD>().AsCached().WithArguments(_defenderSpellsHUD);
        }
    }
}
