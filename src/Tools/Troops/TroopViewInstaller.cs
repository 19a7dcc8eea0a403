/*
 * A Zenject installer that holds scene references for the troop view tool: a troop prefab,
 * previous and next buttons, and a name text.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Tools.Troops
{
	public class TroopViewInstaller : MonoInstaller<TroopViewInstaller>
	{
		public GameObject TroopPrefab;
		public UIButton PreviousButton;
		public UIText NameText;
		public UIButton NextButton;

		public override void InstallBindings()
		{
		}
	}
}
