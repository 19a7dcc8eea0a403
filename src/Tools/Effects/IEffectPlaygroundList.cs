/*
 * List in the effects playground that exposes a settable callback taking the
 * BattleSpecialEffectType that was clicked.
 */
namespace SongsOfConquest.Tools.Effects
{
	using System;
	using Common.Config;
	using Common.Sprites;
	using Common.Battle;
	using UnityEngine;
	using Client.Battle;
	using Client.View.Conditionals;
	using Common;
	using Client.UI;
	using Client.Battle.BattleSpecialEffects;

	public interface IEffectPlaygroundList
    {
        Action<BattleSpecialEffectType> OnEffectClicked { get; set; }
    }
}
