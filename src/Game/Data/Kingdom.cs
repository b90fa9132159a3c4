/*
 * Models one kingdom, made either at runtime around a king general or from a split text record
 * through Populate. Populate keeps a name, a king id, a status and a diplomacy list that are
 * already set, so it can be applied over an existing instance. It always overwrites difficulty and
 * ambition and always resets aiIndex. Score, ForceScore and EnemyForceScore are recomputed on
 * every read from GetCities and GetGenerals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    [Serializable]
    public class Kingdom : Element
    {
        /// <summary>
        /// Difficulty 0 makes IsRandom true. Ambition is drawn by GameMath.Rand with bounds 10 and
        /// 90.
        /// </summary>
        public Kingdom(short id, General king)
        {
            Id = id;
            Name = king.Name + "军";
            kingGeneralId = king.Id;
            difficulty = 0;
            ambitious = (short)GameMath.Rand(10, 90);
            status = KingdomStatus.Running;
            diplomacies = new List<KingdomDiplomacy>();
            aiIndex = 0;
        }

        /// <summary>
        /// The fields start at their defaults, so every guard in Populate takes its value from the
        /// record.
        /// </summary>
        public Kingdom(string[] data)
        {
            Id = short.Parse(data[0]);
            Populate(data);
        }

        public void Populate(string[] data)
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = data[1];
            }
            // Zero counts as unset, so a kingdom whose king has id 0 gets data[2] in its place.
            if (kingGeneralId == 0)
            {
                kingGeneralId = short.Parse(data[2]);
            }
            difficulty = short.Parse(data[3]);
            ambitious = short.Parse(data[4]);
            // Only None is replaced with Running. Any other status already set is kept.
            if (status == KingdomStatus.None)
            {
                status = KingdomStatus.Running;
            }
            if (diplomacies == null)
            {
                diplomacies = new List<KingdomDiplomacy>();
            }
            // Reset on every call, even when the rest of the state is kept.
            aiIndex = 0;
        }

        private short kingGeneralId;
        private KingdomStatus status; 
        private short difficulty;  //0实力随机


        private List<KingdomDiplomacy> diplomacies;
        private int aiIndex;
        private short ambitious;

        /// <summary>
        /// For example, 3 cities, 10 generals and a force score of 250 give 3000 + 1000 + 250 =
        /// 4250. GetCities is called twice, once here and once inside ForceScore.
        /// </summary>
        public int Score
        {
            get
            {
                City[] cities = this.GetCities();
                General[] generals = this.GetGenerals();

                return cities.Length * 1000 + generals.Length * 100 + ForceScore;
            }
        }

        public int ForceScore
        {
            get
            {
                return this.GetCities().Sum(c => c.ForceScore);
            }
        }

        public int EnemyForceScore
        {
            get
            {
                return this.GetCities().Sum(c => c.EnemyForceScore);
            }
        }

        public bool IsRandom { get { return difficulty == 0; } }

        public int AiIndex { get { return aiIndex; } set { aiIndex = value; } }

        public List<KingdomDiplomacy> Diplomacies { get { return diplomacies; } set { diplomacies = value; } }

        public short Difficulty { get { return difficulty; } set { difficulty = value; } }

        public KingdomStatus Status { get { return status; } set { status = value; } }

        public short KingGeneralId { get { return kingGeneralId; } set { kingGeneralId = value; } }

        public short Ambitious { get { return ambitious; } set { ambitious = value; } }
    }
}
