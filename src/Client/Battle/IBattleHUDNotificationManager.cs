/*
 * Declares the ways to show battle HUD notifications: by attacker side, at a tile position, as
 * large text, as simple text at a screen position, or at a troop's effect node after an optional
 * delay.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public interface IBattleHUDNotificationManager
    {
        void Show(bool isAttacker, string localizedText);
        void Show(string localizedText, Vector2Int position);
        void ShowLarge(string localizedText, string soundKey = null, FontType fontType = FontType.Default);
        void ShowSimple(string textKey, Vector3 screenPosition, string soundKey = null);
        void ShowAtTroop(int id, AbstractSpecialEffectBehaviour.CharacterEffectNode node, string localizationKey, float delay = 0f);
    }
}
