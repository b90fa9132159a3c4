/*
 * Holds one general's stats, placement and entry rules, read from a row of string columns where
 * column 0 is the id and column 1 the name. The constructor calls Populate, which fills each
 * numeric field only while it still holds its default, so values already set on the object are
 * kept. Reset later rewrites the core stats from the stored row and marks the general Dismissed.
 * The public setters clamp each stat to its range. The score properties weigh Force, Intelligence
 * and Morality through GameMath.ScoreProperty to rank generals for different roles.
 */
using System;
using UnityEngine;
using Game;
using Game.Core;

namespace Game.Data
{
	[Serializable]
	public class General : Element
	{
		/// <summary>
		/// Row last passed to Populate; Reset reads it again and returns at once while it is null.
		/// </summary>
		private string[] originalData;
		
		private int currentStamina;
		private int stamina;
		private int force;
		private int loyal;
		private int intelligence;
		private int morality;
		private short cityId;
		private int experience;
		/// <summary>
		/// Starts at -1 rather than 0 so Populate can tell an unset army from a real 0; the Army
		/// setter never stores a value below 0.
		/// </summary>
		private int army = -1;
		private short weaponId;
		private short armorId;
		private ArmyType armyType;
		private int level;
		private GeneralStatus status;
		private int endYear;
		private int startYear;
		private GeneralStartMethod startMothod;
		private short startRelatedId;
		/// <summary>
		/// These three text fields are left out of serialization and are set again only through
		/// Populate.
		/// </summary>
		[NonSerialized]
		private string specialStartCondition = "";
		[NonSerialized]
		private string specialMark = "";
		[NonSerialized]
		private string comment = "";
		public General (string[] data)
		{
			// Column 0 is parsed here because Populate never reads it.
			Id = short.Parse(data[0]);
			Populate(data);
		}
		
		public void Reset()
		{
			if(originalData == null)
				return;
			stamina = short.Parse(originalData[2]);
			currentStamina = stamina;
			// Force adds the level column to the base value: base 80 at level 3 gives 80 + 3 - 1 =
			// 82, so level 1 adds nothing.
			force = int.Parse(originalData[3]) + int.Parse(originalData[13]) - 1;
			intelligence = int.Parse(originalData[4]);
			loyal = int.Parse(originalData[5]);
			morality = int.Parse(originalData[6]);
			// Column 8 is stored in hundreds, so 5 becomes 500.
			experience = int.Parse(originalData[8]) * 100;
			level = int.Parse(originalData[13]);
			// Unlike Populate, Reset overwrites these fields whatever they hold, and it leaves
			// city, army, equipment and entry fields unchanged.
			status = GeneralStatus.Dismissed;
		}

		public void Populate(string[] data)
		{			
			originalData = data;
			// Each field below is filled only while it holds its default (0, or -1 for army), so
			// calling again with the same row keeps stats already changed in play.
			if(stamina == 0)
				stamina = short.Parse(data[2]);
			if(currentStamina == 0)
				currentStamina = stamina;
			if(force == 0)
				force = int.Parse(data[3]) + int.Parse(data[13]) - 1;
			if(intelligence == 0)
				intelligence = int.Parse(data[4]);
			if(loyal == 0)
				loyal = int.Parse(data[5]);
			if(morality == 0)
				morality = int.Parse(data[6]);
			// City is also refreshed from the row for as long as the general has not started.
			if(cityId == 0 || status == GeneralStatus.NotStart)
				cityId = short.Parse(data[7]);
			// Experience under 100 counts as unset, which matches the 100-per-point scale of
			// column 8.
			if(experience < 100)
				experience =int.Parse(data[8]) * 100;
			if(army < 0)
				army = int.Parse(data[9]);
			if(weaponId == 0)
				weaponId = short.Parse(data[10]);
			if(armorId == 0)
				armorId = short.Parse(data[11]);
			if(level == 0)
				level = int.Parse(data[13]);
			if(status == GeneralStatus.NotStart)
				status = (GeneralStatus)int.Parse(data[14]);

			// The fields from here on are always taken from the row, whatever they held before.
			Name = data[1];
			// Stamina and current stamina were filled under separate conditions above, so current
			// stamina is capped to the maximum here.
			if(currentStamina > stamina)
				currentStamina = stamina;
			armyType = (ArmyType)int.Parse(data[12]);
			endYear = int.Parse(data[15]);
			startYear = int.Parse(data[16]);
			// The first character of column 17 sets the entry method. "&", "@" and "+" are
			// followed by a related id, so "&12" gives Folllow with id 12. "!" is followed by free
			// condition text. Any other prefix leaves the method unchanged.
			if(data[17].StartsWith("*"))
			{
				startMothod = GeneralStartMethod.Any;
			}
			else if(data[17].StartsWith("&"))
			{
				startMothod = GeneralStartMethod.Folllow;
				startRelatedId = short.Parse(data[17].Substring(1));
			}
			else if(data[17].StartsWith("@"))
			{
				startMothod = GeneralStartMethod.Persuade;
				startRelatedId = short.Parse(data[17].Substring(1));
			}
			else if(data[17].StartsWith("+"))
			{
				startMothod = GeneralStartMethod.Join;
				startRelatedId = short.Parse(data[17].Substring(1));
			}
			else if(data[17].StartsWith("!"))
			{
				startMothod = GeneralStartMethod.Special;
				specialStartCondition = data[17].Substring(1);
			}
			
			// Columns 18 and 19 are optional, and shorter rows keep the empty defaults.
			if(data.Length >= 19)
				specialMark = data[18];
			
			if(data.Length >= 20)
				comment = data[19];
		}
		
		public int Score
		{
			get
			{
				return GameMath.ScoreProperty(Force) + 
					   GameMath.ScoreProperty(Intelligence) +
						GameMath.ScoreProperty(Morality);
			}
		}
		
		public int LeaderScore
		{
			get
			{
				// Weights Force 1.5, Intelligence 1.0 and Morality 0.5, then rounds the sum with
				// GameMath.Int.
				return GameMath.Int
				(
					GameMath.ScoreProperty(Force) * 1.5f +
					GameMath.ScoreProperty(Intelligence) * 1.0f +
					GameMath.ScoreProperty(Morality) * 0.5f
				);
			}
		}
		
		public int AdminScore
		{
			get
			{
				// Subtracts 50 for each point Intelligence or Force goes above 80: with Force 90
				// and Intelligence 70, the morality score loses 500.
				return GameMath.ScoreProperty(Morality) -
					(Intelligence >= 80 ? (Intelligence - 80) * 50 : 0) -
					(Force >= 80 ? (Force - 80) * 50 : 0);
			}
		}
		
		public int MilitaryScore
		{
			get
			{
				return GameMath.Int
				(
					GameMath.ScoreProperty(Force) * 1.1f +
					GameMath.ScoreProperty(Intelligence)
				);
			}
		}

		public int ForceScore
		{
			get
			{
				// Adds a troop term to the stat scores: the attack factor for Force times Army
				// times 0.005.
				return GameMath.Int
				(
					GameMath.ScoreProperty(Force) + 
					GameMath.ScoreProperty(Intelligence) * 1.5f +
                    CoreMethod.Army_AttackBaseFactor(Force) * Army * 0.005f
				);
			}
		}
		
		public bool IsMilitary
		{
			get
			{
				// Force 70 and Intelligence 70 counts as military, but 60 and 60 does not.
				return Force > Intelligence || (Force >= 70 && Force >= Intelligence);
			}
		}
		
		public bool IsKing
		{
			get
			{
				var kingdom = this.GetKingdom();
				// The general is king only if it belongs to a kingdom whose KingGeneralId equals
				// this Id.
				return kingdom != null && kingdom.KingGeneralId == Id;
			}
		}
		
		public int CurrentStamina
		{
			get { return currentStamina; }
			set { currentStamina = GameMath.Clamp(value, 0, Stamina); }
		}
		public int Stamina
		{
			get { return stamina; }
			set
			{
				// Setting the maximum also refills current stamina to the clamped value.
				stamina = GameMath.Clamp(value, 1, 100);
				currentStamina = stamina;
			}
		}
		public int Force
		{
			get { return force; }
			set { force = GameMath.Clamp(value, 1, 255); }
		}
		public int Loyal
		{
			get { return loyal; }
			set { loyal = GameMath.Clamp(value, 1, 100); }
		}
		public int Intelligence
		{
			get { return intelligence; }
			set { intelligence = GameMath.Clamp(value, 1, 255); }
		}
		public int Morality
		{
			get { return morality; }
			set { morality = GameMath.Clamp(value, 1, 255); }
		}
		public short CityId
		{
			get { return cityId; }
			set { cityId = value; }
		}
		public int Experience
		{
			get { return experience; }
			set { experience = GameMath.Clamp(value, 0, 30000); }
		}
		public int Army
		{
			get { return army; }
			set { army = GameMath.Clamp(value, 0, 1000); }
		}
		public short WeaponId
		{
			get { return weaponId; }
			set { weaponId = value; }
		}
		public short ArmorId
		{
			get { return armorId; }
			set { armorId = value; }
		}
		public ArmyType ArmyType
		{
			get { return armyType; }
			set { armyType = value; }
		}
		public int Level
		{
			get { return level; }
			set { level = GameMath.Clamp(value, 0, 8); }
		}
		public GeneralStatus Status
		{
			get { return status; }
			set { status = value; }
		}
		public int EndYear
		{
			get { return endYear; }
		}
		public int StartYear
		{
			get { return startYear; }
		}
		public GeneralStartMethod StartMethod
		{
			get { return startMothod; }
		}
		public short StartRelatedId
		{
			get { return startRelatedId; }
		}
		public string SpecialStartCondition
		{
			get { return specialStartCondition; }
		}
		public string SpecialMark
		{
			get { return specialMark; }
		}
		public string Comment
		{
			get { return comment; }
		}
	}
}
