/*
 * Loads every sprite under the PudSprites resources folder and arranges them by court side,
 * powerup type, level and animation frame. Undefined sides and the None powerup are skipped. Boss
 * has one level with one frame; every other type has three levels with five frames each. Sprites
 * are looked up by composed name, and a name with no match leaves a null entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PudSpriteLoader
{
	public PudSpriteLoader()
	{	}

	public IDictionary<CourtSide, Dictionary<PowerupType, Sprite[][]>> LoadPudSprites()
	{
		var allSprites = Resources.LoadAll<Sprite>("PudSprites").ToList();
		var courtSides = Enum.GetValues(typeof(CourtSide));
		var powerupTypes = Enum.GetValues(typeof(PowerupType));
		
		var spritesMap = new Dictionary<CourtSide, Dictionary<PowerupType, Sprite[][]>>();
		
		foreach (CourtSide courtSide in courtSides)
		{
			if (courtSide == CourtSide.Undefined)
				continue;
			
			var partialMap = new Dictionary<PowerupType, Sprite[][]>();
			spritesMap.Add(courtSide, partialMap);
			
			foreach (PowerupType powerupType in powerupTypes)
			{
				if (powerupType == PowerupType.None)
					continue;
				
				// Sets the size of the outer array, which is indexed from 0 to maxLevel - 1.
				int maxLevel = powerupType == PowerupType.Boss ? 1 : 3;
				
				var powerupLevelSprites = new Sprite[maxLevel][];
				partialMap.Add(powerupType, powerupLevelSprites);
				
				for (int powerupLevel = 0; powerupLevel < maxLevel; powerupLevel++)
				{
					// Array slots are zero-based but sprite names use levels starting at 1, while
					// frame numbers start at 0. Left, Speed, slot 1, frame 4 gives
					// pud_left_speed2_4.
					var level = powerupLevel + 1;
					
					var animationFrameCount = powerupType == PowerupType.Boss ? 1 : 5;
					
					var frameAnimationSprites = new Sprite[animationFrameCount];
					powerupLevelSprites[powerupLevel] = frameAnimationSprites;
					
					for (int animationFrameIndex = 0; animationFrameIndex < animationFrameCount; animationFrameIndex++)
					{
						var spriteName = SpriteName(courtSide, powerupType, level, animationFrameIndex);
						// List.Find returns null when no sprite has that name, so a missing file
						// shows up as a null frame rather than an error.
						var sprite = allSprites.Find(s => s.name == spriteName);
						frameAnimationSprites[animationFrameIndex] = sprite;
					}
				}
			}
		}
		
		return spritesMap;
	}
	
	protected string SpriteName(CourtSide courtSide, PowerupType powerupType, int powerupLevel, int animationFrameIndex)
	{
		// Format = {0}_{1}{2}_{3}
		// pud_{leftOrRight}_{sizeOrSpeedOrSpinOrBoss}{level}_{index}
		
		return string.Format("pud_{0}_{1}{2}_{3}",
			CourtSideToNamePart(courtSide), 
			PowerupTypeNamePart(powerupType), 
			PowerupLevelNamePart(powerupLevel), 
			AnimationFrameIndexNamePart(animationFrameIndex));
	}

	protected string CourtSideToNamePart(CourtSide courtSide)
	{
		switch (courtSide)
		{
			case CourtSide.Left:	return "left";
			case CourtSide.Right:	return "right";
			// Undefined, or any other value, reaches this throw; the loader skips Undefined before
			// calling it.
			default:				throw new InvalidOperationException("Incorrect court side value.");
		}
	}
	
	protected string PowerupTypeNamePart(PowerupType powerupType)
	{
		switch (powerupType)
		{
			case PowerupType.Size:		return "size";
			case PowerupType.Speed:		return "speed";
			case PowerupType.Spin:		return "spin";
			case PowerupType.Boss:		return "boss";
			// None is skipped before this point, so only an enum value without a case here throws.
			default:						throw new InvalidOperationException("Incorrect powerup type.");
		}
	}
	
	protected string PowerupLevelNamePart(int level)
	{
		return level.ToString();
	}
	
	protected string AnimationFrameIndexNamePart(int index)
	{
		return index.ToString();
	}
}
