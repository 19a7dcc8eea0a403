/*
 * A Zenject factory whose Create call makes one troop picker button, as bound by
 * TroopPickerInstaller.
 */
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector {
    public class TroopPickerButtonFactory:PlaceholderFactory<ITroopPickerButton> {
        
    }
}
