/*
 * Asset holding power-up prefabs beside an int array of prefill capacities; the static getter
 * loads it from Resources on every access.
 */
namespace Titan.Match
{
	using UnityEngine;

	public class PowerUpCollection : EditorFriendlyScriptableObject
	{
		const string POWERUP_COLLECTION_ASSET_NAME = "PowerUps/PowerUpCollection";
		const string POWERUP_COLLECTION_ASSET_FOLDER = "Assets/Common/Resources/";

		[SerializeField]
		private PowerUp[] powerUps;

		[SerializeField]
		private int[] powerUpPrefillCapacity;

		public PowerUp[] PowerUps
		{
			get
			{
				return powerUps;
			}
		}

		public int[] PowerUpPrefillCapacity
		{
			get
			{
				return powerUpPrefillCapacity;
			}
		}

		public static PowerUpCollection PowerUpCollectionPrefab
		{
			get
			{
				return Resources.Load<PowerUpCollection>(POWERUP_COLLECTION_ASSET_NAME);
			}
		}
	}
}
