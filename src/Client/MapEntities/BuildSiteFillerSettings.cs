/*
 * Asset holding the three filler prefabs that BuildSiteFiller picks from by entity and blueprint
 * footprint size.
 */
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
	[CreateAssetMenu(fileName = "BuildSiteFillerSettings", menuName = "Commanders/BuildSite Filler Settings")]
	public class BuildSiteFillerSettings : ScriptableObject
	{
		public GameObject smallOnLarge;
		public GameObject mediumOnLarge;
		public GameObject smallOnMedium;
	}
}
