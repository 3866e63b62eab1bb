/*
 * Stores which pad the player owns and a status for each pad colour scheme, and reads and writes
 * them through IBinarySerializable. A status is read and written by scheme index, and a scheme
 * that has no entry counts as Locked. The binary layout is the format id, the owned flag, a
 * one-byte entry count, then a status byte and an index byte for each entry. SetOwner has to be
 * called before deserializing, because the reader passes the equipped scheme back to the owning
 * Player.
 */
using Titan.Managers;
using static Titan.Match.PadColorScheme;
using Titan.Serialization;
using System.Collections.Generic;

namespace Titan
{
    public class SerializedPadData : IBinarySerializable
    {
        /// <summary>
        /// This id is written first by Serialize, and Deserialize only reads a body when the stored
        /// id equals it. Any other id leaves the object exactly as it was before the read.
        /// </summary>
        private const int CURRENT_FORMAT_ID = 1; // !!! IF EVER CHANGE == UPGRADE SerializedPlayerData.Deserialize !!!

        public bool padOwned;
        /// <summary>
        /// Pairs a scheme index, kept as a byte, with its status. The list below holds these
        /// objects, so changing an entry's status updates it in place.
        /// </summary>
        public class PadColorSchemeData
        {
            public byte padColorSchemeIndex;
            public PadColorSchemeStatus padColorSchemeStatus;

            public PadColorSchemeData(byte padColorSchemeIndex, PadColorSchemeStatus padColorSchemeStatus)
            {
                this.padColorSchemeIndex = padColorSchemeIndex;
                this.padColorSchemeStatus = padColorSchemeStatus;
            }
        }
        
        /// <summary>
        /// Lookups are linear searches by index, which keeps each index in at most one entry as
        /// long as entries are added only through SetPadColorSchemeData and the reader.
        /// </summary>
        private List<PadColorSchemeData> padColorSchemeDataList;

        private Player player;

        public SerializedPadData()
        {
            this.padColorSchemeDataList = new List<PadColorSchemeData>();
        }

        public void SetOwner(Player player)
        {
            this.player = player;
        }

        /// <summary>
        /// Updates the first entry whose index matches and returns at once. When no entry matches,
        /// a new entry is appended with the index cast to a byte.
        /// </summary>
        public void SetPadColorSchemeData(int colorSchemeIndex, PadColorSchemeStatus status)
        {
            for (int i = 0; i < padColorSchemeDataList.Count; i++)
            {
                if (padColorSchemeDataList[i].padColorSchemeIndex == colorSchemeIndex)
                {
                    padColorSchemeDataList[i].padColorSchemeStatus = status;
                    return;
                }
            }
            padColorSchemeDataList.Add(new PadColorSchemeData((byte)colorSchemeIndex, status));
        }

        /// <summary>
        /// Returns Locked for any index that has never been set, so an empty list means every
        /// scheme reads as Locked.
        /// </summary>
        public PadColorSchemeStatus GetPadColorSchemeStatus(int colorSchemeIndex)
        {
            for (int i = 0; i < padColorSchemeDataList.Count; i++)
            {
                if (padColorSchemeDataList[i].padColorSchemeIndex == colorSchemeIndex)
                {
                    return padColorSchemeDataList[i].padColorSchemeStatus;
                }
            }
            return PadColorSchemeStatus.Locked;
        }
        
        #region IBinarySerializableInterface
        void IBinarySerializable.Serialize(IBinaryWrite bw)
        {
            bw.Write(CURRENT_FORMAT_ID);
            bw.Write(padOwned);
            // The count is written as a single byte, and the reader reads back a byte count and
            // then exactly that many status/index pairs.
            bw.Write((byte)padColorSchemeDataList.Count);
            for (int i = 0; i < padColorSchemeDataList.Count; i++)
            {
                bw.Write((byte)padColorSchemeDataList[i].padColorSchemeStatus);
                bw.Write(padColorSchemeDataList[i].padColorSchemeIndex);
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
        /// Merges the stored entries into the current list instead of replacing it. Entries that
        /// are already present and do not appear in the stream keep their values.
        /// </summary>
        private void Deserialize_Version_1(IBinaryRead br)
        {
            padOwned = br.ReadBoolean();
            byte listSize = br.ReadByte();
            for (int i = 0; i < listSize; i++)
            {
                // The byte order is status first, then index, which matches the writes in
                // Serialize.
                PadColorSchemeStatus status = (PadColorSchemeStatus)br.ReadByte();
                byte index = br.ReadByte();
                // existedBefore ends true only if the loop breaks on a match. That way a scheme
                // appears only once, even if the stream holds it more than once.
                bool existedBefore = false;
                for (int j = 0; j < padColorSchemeDataList.Count; j++)
                {
                    existedBefore = padColorSchemeDataList[j].padColorSchemeIndex == index;
                    if (existedBefore)
                    {
                        padColorSchemeDataList[j].padColorSchemeStatus = status;
                        break;
                    }
                }
                if (!existedBefore)
                {
                    padColorSchemeDataList.Add(new PadColorSchemeData(index, status));
                }
                // Each entry marked Equipped is passed to the owner. player must have been set
                // through SetOwner, or this call fails on a null reference.
                if (status == PadColorSchemeStatus.Equipped)
                {
                    player.EquipPadFromLastSession(index);
                }
            }
        }
        #endregion
    }
}
