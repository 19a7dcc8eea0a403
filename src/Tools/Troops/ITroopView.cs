/*
 * Steps through battle troop views with Previous and Next, exposing Troop and an OnChanged
 * callback.
 */
namespace SongsOfConquest.Tools.Troops
{
	using System;
	using Client.Battle;
	using UnityEngine;
	using Zenject;

	public interface ITroopView
	{
		Action OnChanged { get; set; }
		void Previous();
		void Next();
		BattleTroopView Troop { get; }
	}
}
