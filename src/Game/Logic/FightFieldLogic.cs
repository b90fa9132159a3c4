/*
 * Grid logic for a 20-column by 9-row battlefield whose Y grows downward. It decides which cells a
 * unit may enter, picks the next step toward a target and the enemy a unit should strike, and
 * converts between cells and local Vector2 positions. Every query reads the fight through
 * FightLogic.CurrentFight rather than taking one as a parameter, so that static state must be set
 * first. FindTowardLocation builds an ordered list of candidate steps, and
 * IsValidFightFieldLocation picks the first usable one by checking bounds, terrain and occupancy
 * through GetUnitByLocation.
 */
using System.Linq;
using System.Collections.Generic;
using Game.Core;
using Game.Data;
using UnityEngine;

namespace Game.Logic {
	internal static class FightFieldLogic {
		/// <summary>
		/// Side length of one square tile in local units. 20 tiles span 800 wide and 9 tiles span
		/// 360 high, which gives the 400 and 180 offsets used in the conversions.
		/// </summary>
		public const int FIGHTFIELD_TILE_LENGTH = 40;
		/// <summary>
		/// 获取方向
		/// </summary>
		/// <returns>The direction.</returns>
		/// <param name="current">Current.</param>
		/// <param name="target">Target.</param>
		public static FightUnitDirection GetDirection(Point current, Point target) {
			// A horizontal difference wins over a vertical one, so a diagonal target reports Left
			// or Right. Middle means the same cell.
			if(target.X > current.X) {
				return FightUnitDirection.Right;
			} else if(target.X < current.X) {
				return FightUnitDirection.Left;
			} else if(target.Y > current.Y) {
				return FightUnitDirection.Down;
			} else if(target.Y < current.Y) {
				return FightUnitDirection.Up;
			} else {
				return FightUnitDirection.Middle;
			}
		}
		/// <summary>
		/// 位置是否处于战场范围之内
		/// </summary>
		/// <returns><c>true</c> if this instance is inside fight field location the specified fieldPoint; otherwise, <c>false</c>.</returns>
		/// <param name="fieldPoint">Field point.</param>
		static bool IsInsideFightFieldLocation(Point fieldPoint) {
			// Columns 0 to 19 and rows 0 to 8.
			return fieldPoint.X >= 0 && fieldPoint.X < 20 && fieldPoint.Y >= 0 && fieldPoint.Y < 9;
		}
		/// <summary>
		/// 位置是否可通行
		/// </summary>
		/// <returns><c>true</c> if this instance is valid fight field location the specified fieldPoint; otherwise, <c>false</c>.</returns>
		/// <param name="fieldPoint">Field point.</param>
		static bool IsValidFightFieldLocation(FightUnit unit, Point fieldPoint) {
			// The terrain sets are read in the layout where the player attacks. When the player
			// defends, the column is mirrored before lookup, so column 2 becomes 17. Bounds and
			// occupancy still use the unmirrored point.
			var location = FightLogic.CurrentFight.PlayerSide == FightSide.Attacker ? fieldPoint : new Point(19 - fieldPoint.X, fieldPoint.Y);
			// Cells in FitPassLocations are passable only for generals that AdaptFight accepts on
			// this terrain; cells in NoPassLocations never are.
			bool adapt = GeneralLogic.AdaptFight(unit.FightArmy.BattleArmy.General, FightLogic.CurrentFight.Terrain);
			return IsInsideFightFieldLocation(fieldPoint) &&
			!FightLogic.CurrentFight.Field.NoPassLocations.Contains(location) &&
			(adapt || !FightLogic.CurrentFight.Field.FitPassLocations.Contains(location)) &&
			GetUnitByLocation(fieldPoint) == null;
		}
		/// <summary>
		/// 以中心点得到九宫格点（包含中心点）
		/// </summary>
		/// <returns>The square points.</returns>
		/// <param name="center">Center.</param>
		public static Point[] GetSquarePoints(this Point center) {
			// Yields up to 9 cells and drops any that fall off the board, so a corner such as
			// (0,0) gives 4.
			List<Point> points = new List<Point>();
			for(int x = -1; x <= 1; x++) {
				for(int y = -1; y <= 1; y++) {
					points.Add(new Point(center.X + x, center.Y + y));
				}
			}
			return points.Where(p => IsInsideFightFieldLocation(p)).ToArray();
		}
		/// <summary>
		/// 通过战场坐标获取点所在战场的战斗单元
		/// </summary>
		/// <returns>The unit by location.</returns>
		/// <param name="fieldPoint">Field point.</param>
		public static FightUnit GetUnitByLocation(Point fieldPoint) {
			// Gives the first active unit found at the cell, or null when the cell is empty.
			return FightLogic.GetAllActiveUnits().Where(u => u.Location.Equals(fieldPoint)).FirstOrDefault();
		}
		/// <summary>
		/// 在移动距离内获取最靠近攻击者的合理坐标
		/// 
		/// 移动规则：
		/// 宏观：尽量靠近目标而不首先想着突破，只有在无法继续靠近才尝试从左右两边靠近
		/// 微观(同时满足下列要求)：	
		/// 单次移动必须到达相邻的坐标
		/// 不能穿过其它角色所在的坐标
		/// 不能靠近将领所在的坐标
		/// 不主动攻击将领所在的坐标
		/// </summary>
		/// <returns>The near valid locations direction.</returns>
		/// <param name="location">Location.</param>
		/// <param name="target">Target.</param>
		/// <param name="preferDirection">Prefer direction.</param>
		public static Point FindTowardLocation(FightUnit unit, Point target, FightUnitDirection preferDirection) {
			// Candidates are collected in order of preference and the first valid one wins. A zero
			// direction component leaves a candidate equal to current, which the final filter
			// removes.
			List<Point> results = new List<Point>();
			Point current = unit.Location;
			Point verticalDir = (current.Y < target.Y) ? Point.Down : Point.Up;
			if(current.Y == target.Y) {
				verticalDir = Point.Zero;
			}
			Point towardDir = (current.X < target.X) ? Point.Right : Point.Left;
			if(current.X == target.X) {
				towardDir = Point.Zero;
			}
			if(current == target) {
				// Null is returned here when the unit already stands on the target.
				return null; // 同一位置没有下位置
			}
			// Next to the target, an orthogonal neighbour offers the target cell itself and a
			// diagonal neighbour offers the two orthogonal steps toward it.
			if(Point.Range(current, target) == 1) {
				if(Point.Distance(current, target) == 1) {
					//相对十字方向
					results.Add(target);
				} else {
					//相对斜方向
					results.Add(current + verticalDir);
					results.Add(current + towardDir);
				}
				// Also tries the cell beside the target on the preferred side, letting the unit
				// slip around it. It steps there directly when that cell is one step away, and
				// otherwise just moves that way.
				Point addition = (preferDirection == FightUnitDirection.Left) ? Point.Left : Point.Right;
				Point newTarget = target + addition;
				if(IsValidFightFieldLocation(unit, newTarget)) {
					if(Point.Distance(current, newTarget) == 1) {
						//相对十字方向
						results.Add(newTarget);
					} else {
						//相对斜方向
						results.Add(current + addition);
					}
				}
			} else {
				if(current.X != target.X) {
					// Non-archers push straight forward first, then sidestep. The sidestep order
					// favours the side whose forward diagonal is free; when both are free it goes
					// toward the target's row, or picks at random when already on that row.
					if(unit.Type != FightUnitType.Archer) {
						results.Add(current + towardDir);
						Point up = current + Point.Up + towardDir;
						bool upValid = IsValidFightFieldLocation(unit, up);
						Point down = current + Point.Down + towardDir;
						bool downValid = IsValidFightFieldLocation(unit, down);
						if(upValid && downValid) {
							// Y grows downward, so current.Y > target.Y means the target is above
							// and Up is tried first.
							bool upFirst = current.Y == target.Y ? GameMath.Percentage(0.5f) : current.Y > target.Y;
							results.Add(current + (upFirst ? Point.Up : Point.Down));
							results.Add(current + (upFirst ? Point.Down : Point.Up));
						} else if(upValid || downValid) {
							results.Add(current + (upValid ? Point.Up : Point.Down));
							results.Add(current + (upValid ? Point.Down : Point.Up));
						} else if(current.Y != target.Y) {
							// With both forward diagonals blocked, only a vertical step toward the
							// target's row is left.
							results.Add(current + verticalDir);
						}
					} else {
						//弓兵总是用尽量的方式突破
						if(GameMath.Abs(current.Y - target.Y) <= 1) {
							// Archers within one row of the target go forward first; farther off,
							// they close the row gap first and then go forward.
							results.Add(current + towardDir);
							if(current.Y == target.Y) {
								results.Add(current + (GameMath.Percentage(0.5f) ? Point.Up : Point.Down));
							} else {
								results.Add(current + verticalDir);
							}
						} else {
							results.Add(current + verticalDir);
							results.Add(current + towardDir);
						}
					}
				} else {
					// In the same column, only a vertical step toward the target is tried.
					results.Add(current + verticalDir);
				}
			}
			// Gives null when every candidate is blocked, so callers get no move for that unit.
			return results.Where(p => p != current && IsValidFightFieldLocation(unit, p)).FirstOrDefault();
		}
		/// <summary>
		/// 选择攻击目标，方位优先：对面 > 斜面 > 两旁
		/// </summary>
		/// <returns>The best target.</returns>
		/// <param name="current">Current.</param>
		public static FightUnit FindBestTarget(this FightUnit current, bool excludeGeneral = false, int addRange = 0) {
			FightArmy opponent = (current.FightArmy.Side == FightSide.Attacker) ? FightLogic.CurrentFight.Defender : FightLogic.CurrentFight.Attacker;
			// Dead and fleeing enemies are ignored, and generals too when excludeGeneral is set.
			var enemies = opponent.Units.Where(u => u.Status != FightUnitStatus.Dead && u.Status != FightUnitStatus.Flee);
			if(excludeGeneral) {
				enemies = enemies.Where(u => u.Type != FightUnitType.General);
			}
			List<FightUnit> targets = new List<FightUnit>();
			int attackRange = current.AttackRange + addRange;
			// Each of the four straight lines keeps only its nearest enemy in range. For example,
			// from (5,4) with range 2 and enemies at (5,3) and (5,2), only (5,3) is the upward
			// candidate.
			var top = enemies.Where(u => u.Location.X == current.Location.X && u.Location.Y < current.Location.Y && current.Location.Y - u.Location.Y <= attackRange).OrderByDescending(u => u.Location.Y).FirstOrDefault();
			if(top != null) {
				targets.Add(top);
			}
			var down = enemies.Where(u => u.Location.X == current.Location.X && u.Location.Y > current.Location.Y && u.Location.Y - current.Location.Y <= attackRange).OrderBy(u => u.Location.Y).FirstOrDefault();
			if(down != null) {
				targets.Add(down);
			}
			var left = enemies.Where(u => u.Location.Y == current.Location.Y && u.Location.X < current.Location.X && current.Location.X - u.Location.X <= attackRange).OrderByDescending(u => u.Location.X).FirstOrDefault();
			if(left != null) {
				targets.Add(left);
			}
			var right = enemies.Where(u => u.Location.Y == current.Location.Y && u.Location.X > current.Location.X && u.Location.X - current.Location.X <= attackRange).OrderBy(u => u.Location.X).FirstOrDefault();
			if(right != null) {
				targets.Add(right);
			}
			// The highest Priority wins. OrderByDescending is stable, so a tie goes to the first
			// one added, in the order up, down, left, right.
			return targets.OrderByDescending(u => u.Priority).FirstOrDefault();
		}
		/// <summary>
		/// 获取攻击角色的敌人
		/// </summary>
		/// <returns>The attacking enemy.</returns>
		/// <param name="current">Current.</param>
		public static FightUnit[] FindAttackingEnemies(this FightUnit current) {
			FightArmy opponent = (current.FightArmy.Side == FightSide.Attacker) ? FightLogic.CurrentFight.Defender : FightLogic.CurrentFight.Attacker;
			// Uses each enemy's own AttackRange, not the current unit's, to find who can reach
			// this unit along a row or column.
			return opponent.Units.Where(u => u.Status != FightUnitStatus.Dead && u.Status != FightUnitStatus.Flee
				&& (u.Location.X == current.Location.X || u.Location.Y == current.Location.Y) && Point.Range(u.Location, current.Location) <= u.AttackRange).ToArray();
		}
		/// <summary>
		/// 战场 位置 转换为 局部位置
		/// </summary>
		/// <returns>The fight field position.</returns>
		/// <param name="fieldPoint">Field point.</param>
		public static Vector2 GetFightFieldPosition(Point fieldPoint) {
			// Gives the tile centre, with the board centred on the origin and y flipped: cell
			// (0,0) maps to (-380, 160) and cell (19,8) to (380, -160).
			return new Vector2(fieldPoint.X * FIGHTFIELD_TILE_LENGTH + FIGHTFIELD_TILE_LENGTH / 2 - 400, 180 - fieldPoint.Y * FIGHTFIELD_TILE_LENGTH - FIGHTFIELD_TILE_LENGTH / 2);
		}
		/// <summary>
		/// 局部位置 转换为 战场位置
		/// </summary>
		/// <returns>field location.</returns>
		/// <param name="fieldPoint">Field pos.</param>
		public static Point GetFightFieldLocation(Vector2 fieldPoint) {
			// Inverse of GetFightFieldPosition; any position inside a tile maps back to that tile's
			// cell.
			return new Point(GameMath.Int((fieldPoint.x + 400) / FIGHTFIELD_TILE_LENGTH), GameMath.Int((180 - fieldPoint.y) / FIGHTFIELD_TILE_LENGTH));
		}
	}
}
