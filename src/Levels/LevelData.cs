/*
 * Holds one level's saved progress and writes it to and reads it from a binary stream. The saved
 * fields are lock state, completion, stars, high score, the collected gem brick ids and two
 * analytics fields. Serialize writes a format id followed by the fields, and Deserialize reads
 * them back in the same order only when the id matches; any other id leaves the current values in
 * place. gemCount is taken from the level-tree gem asset at construction and is not saved.
 */
using System.Collections.Generic;
using Titan.LevelTree;
using Titan.Managers;
using Titan.Serialization;
using UnityEngine;

namespace Titan.Levels
{
    public class LevelData : IBinarySerializable
    {
        /// <summary>
        /// Written first in every record and checked on read to choose the matching reader.
        /// </summary>
        private const int CURRENT_FORMAT_ID = 1;

        public int brickColorSchemeIndex;
        public bool locked = true;
        public bool levelCompleted;
        public byte starsCount;
        public int highScore;

        public List<int> gemBricksCollected;

        public bool analytics_levelVisited;
        private short analytics_replaysUntilFirstVictory;

        public LevelData(int levelId)
        {
            gemBricksCollected = new List<int>();

            if (levelTreeGemsAsset == null)
            {
                levelTreeGemsAsset = LevelTreeGems.LoadAsset();
            }

            gemCount = levelTreeGemsAsset.GemsCount(levelId);
        }

        public short Analytics_replaysUntilFirstVictory
        {
            get => analytics_replaysUntilFirstVictory;

            // Only this setter marks the data as needing a save; writes to the public fields do
            // not.
            set { analytics_replaysUntilFirstVictory = value; needSaveGame = true; }
        }

        private LevelTreeGems levelTreeGemsAsset;
        public byte gemCount;
        
        private bool needSaveGame;

        /// <summary>
        /// Saves at most once per mark, clearing the flag before the game save.
        /// </summary>
        public void TrySaveLevelData()
        {
            if (needSaveGame)
            {
                needSaveGame = false;
                GameManager.Instance.SaveGame();
            }
        }

        void IBinarySerializable.Serialize(IBinaryWrite bw)
        {
            bw.Write(CURRENT_FORMAT_ID);

            bw.Write(brickColorSchemeIndex);
            bw.Write(locked);

            bw.Write(levelCompleted);
            bw.Write(starsCount);
            bw.Write(highScore);

            // The list is stored as a count followed by each brick id, so three gems take four
            // ints.
            int gemsCount = gemBricksCollected.Count;

            bw.Write(gemsCount);

            for (int i = 0; i < gemsCount; i++)
            {
                bw.Write(gemBricksCollected[i]);
            }

            bw.Write(analytics_levelVisited);
            bw.Write(analytics_replaysUntilFirstVictory);
        }

        void IBinarySerializable.Deserialize(IBinaryRead br)
        {
            // An unknown format id matches no case, so nothing more is read.
            switch (br.ReadInt32())
            {
                case CURRENT_FORMAT_ID:

                    Deserialize_Version_1(br);

                    break;
            }
        }

        int IBinarySerializable.GetCurrentFormatId() => CURRENT_FORMAT_ID;

        private void Deserialize_Version_1(IBinaryRead br)
        {
            brickColorSchemeIndex = br.ReadInt32();
            locked = br.ReadBoolean();

            levelCompleted = br.ReadBoolean();
            starsCount = br.ReadByte();
            highScore = br.ReadInt32();

            int countGems = br.ReadInt32();
            // The list is cleared first so that loading replaces, rather than extends, any ids
            // already in it.
            gemBricksCollected.Clear();

            for (int i = 0; i < countGems; i++)
            {
                gemBricksCollected.Add(br.ReadInt32());
            }

            analytics_levelVisited = br.ReadBoolean();

            analytics_replaysUntilFirstVictory = br.ReadInt16();
        }
    }
}
