/*
 * Plain mutable record with no logic of its own; every property is a public auto-property, and
 * nothing validates their values.
 */
using Game.Data;

namespace Game.Logic
{
	public class BattleDelayStrategy {
		public string Id { get; set; }
		public Point Location { get; set; }
		public BattleArmy Caster { get; set; }
		public int Damage { get; set; }
		public int Turn { get; set; }
		public int AffectTurn { get; set; }
		public bool Stop { get; set; }
		public BattleStrategy Strategy { get; set; }
	}
}
