/*
 * Returns found Unity Objects as a List.
 */
namespace SongsOfConquest.Tools
{
	using System.Collections.Generic;
	using UnityEngine;

	public interface IAssetFinder
	{
		List<Object> GetAll();
	}
}
