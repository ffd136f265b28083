using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Loads the ball trail materials from a Resources folder, one for the plain ball and one for
/// each power-up a pud can carry. Material names are ball_{classicOrSizeOrSpeedOrSpinOrBoss}.
/// </summary>
public class BallMaterialLoader
{
	public BallMaterialLoader()
	{	}

	public IDictionary<PowerupType, Material> LoadBallMaterials()
	{
		var allMaterials = Resources.LoadAll<Material>("BallMaterials").ToList();

		var materialsMap = new Dictionary<PowerupType, Material>();
		foreach (PowerupType powerupType in Enum.GetValues(typeof(PowerupType)))
		{
			var materialName = "ball_" + PowerupTypeNamePart(powerupType);
			materialsMap.Add(powerupType, allMaterials.Find(m => m.name == materialName));
		}

		return materialsMap;
	}

	protected string PowerupTypeNamePart(PowerupType powerupType)
	{
		switch (powerupType)
		{
			case PowerupType.None:		return "classic";
			case PowerupType.Size:		return "size";
			case PowerupType.Speed:		return "speed";
			case PowerupType.Spin:		return "spin";
			case PowerupType.Boss:		return "boss";
			default:					throw new InvalidOperationException("Incorrect powerup type.");
		}
	}
}
