/*
 * Loads every sprite under the Flags resources path into a dictionary keyed by sprite name;
 * duplicate names make ToDictionary throw.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlagSpritesLoader
{
	public IDictionary<string, Sprite> LoadFlagSprites()
	{
		var sprites = Resources.LoadAll<Sprite>("Flags");
		return sprites.ToList().ToDictionary(s => s.name);
	}
}
