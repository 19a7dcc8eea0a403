/*
 * Defines an async callback for gamepad troop management over one to three troop parents. Only the
 * first argument is required, and the others default to null.
 */
using SongsOfConquest.Common;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.UI
{
    public delegate Async ShowGamepadTroopManagementCallback(
        TroopParentData? firstParent,
        TroopParentData? secondParent = null,
        TroopParentData? thirdParent = null);
}
