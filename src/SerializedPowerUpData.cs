/*
 * The player's upgrade level of each power-up type, saved inside Player after the pad data:
 * int format id, byte count, then one byte level per PowerUp.PowerUpType value in enum order.
 * Every level starts at 0.
 */
using Titan.Match;
using Titan.Serialization;

namespace Titan
{
	public class SerializedPowerUpData : IBinarySerializable
	{
		private const int CURRENT_FORMAT_ID = 1;

		private readonly byte[] upgradeLevels = new byte[(int)PowerUp.PowerUpType.Undefined + 1];

		public byte GetUpgradeLevel(PowerUp.PowerUpType powerUpType)
		{
			return upgradeLevels[(int)powerUpType];
		}

		public void SetUpgradeLevel(PowerUp.PowerUpType powerUpType, byte level)
		{
			upgradeLevels[(int)powerUpType] = level;
		}

		#region IBinarySerializableInterface
		void IBinarySerializable.Serialize(IBinaryWrite bw)
		{
			bw.Write(CURRENT_FORMAT_ID);
			bw.Write((byte)upgradeLevels.Length);
			for (int i = 0; i < upgradeLevels.Length; i++)
			{
				bw.Write(upgradeLevels[i]);
			}
		}

		void IBinarySerializable.Deserialize(IBinaryRead br)
		{
			int formatId = br.ReadInt32();

			if (formatId == CURRENT_FORMAT_ID)
			{
				Deserialize_Version_1(br);
			}
		}

		int IBinarySerializable.GetCurrentFormatId()
		{
			return CURRENT_FORMAT_ID;
		}

		/// <summary>
		/// Levels of types this build does not know are read and dropped.
		/// </summary>
		private void Deserialize_Version_1(IBinaryRead br)
		{
			byte count = br.ReadByte();
			for (int i = 0; i < count; i++)
			{
				byte level = br.ReadByte();
				if (i < upgradeLevels.Length)
				{
					upgradeLevels[i] = level;
				}
			}
		}
		#endregion
	}
}
