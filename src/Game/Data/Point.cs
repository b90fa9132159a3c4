/*
 * Integer grid coordinate with value equality, vector arithmetic and distance helpers. Up is (0,
 * -1), so Y grows downward. Equality compares X and Y, and == accepts null on either side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
	[Serializable]
	public class Point : IEquatable<Point>
	{
		public Point(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}
		
		public override int GetHashCode()
		{
			// Multiplication binds tighter than XOR, so (1, 2) hashes to 397 ^ 2 = 399.
			return X * 397 ^ Y;
		}
	
		public override bool Equals(object obj)
		{
			return obj is Point && Equals((Point)obj);
		}
	
		public bool Equals(Point other)
		{
			if(other == null)
				return false;
			return X == other.X && Y == other.Y;
		}

		public static Point operator+(Point lhs, Point rhs)
		{
			return new Point(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}
			
		public static Point operator-(Point lhs, Point rhs)
		{
			return new Point(lhs.X - rhs.X, lhs.Y - rhs.Y);
		}
		
		public static bool operator==(Point lhs, Point rhs)
		{
			// The same reference, including both being null, counts as equal before the null
			// checks run.
			if(System.Object.ReferenceEquals(lhs, rhs))
				return true;
			if(System.Object.ReferenceEquals(lhs, null) || System.Object.ReferenceEquals(rhs, null))
				return false;
			return lhs.Equals(rhs);
		}

		public static bool operator!=(Point lhs, Point rhs)
		{
			return !(lhs == rhs);
		}
		
		public static Point operator*(Point lhs, int rhs)
		{
			return new Point(lhs.X * rhs, lhs.Y * rhs);
		}
		
		public static int Distance(Point current, Point target)
		{
			// Manhattan distance: (0, 0) to (3, -2) gives 5.
			return Math.Abs(current.X - target.X) + Math.Abs(current.Y - target.Y);
		}

		public static int Range(Point current, Point target)
		{
			// Chebyshev distance, counting a diagonal step as 1: the same pair gives 3.
			return Math.Max(Math.Abs(current.X - target.X), Math.Abs(current.Y - target.Y));
		}
		
		public static Point Center(Point lhs, Point rhs)
		{
			// Integer division truncates toward zero: (1, 0) and (4, 0) give (2, 0), and (-1, 0)
			// and (-4, 0) give (-2, 0).
			return new Point((lhs.X + rhs.X) / 2, (lhs.Y + rhs.Y) / 2);
		}
		
		public static bool Line(Point lhs, Point rhs)
		{
			return lhs.X == rhs.X || lhs.Y == rhs.Y;
		}
		
		/// <summary>
		/// Returns the full square of side 2 * range + 1, including this point itself: range 1
		/// gives 9 points, range 0 only this point, and a negative range none.
		/// </summary>
		public Point[] GetAroundPoints(int range)
		{
			var result = new List<Point>();
			for(int i = X - range; i <= X + range; i ++)
			{
				for(int j = Y - range; j <= Y + range; j ++)
				{
					result.Add(new Point(i, j));
				}
			}
		
			return result.ToArray();
		}
		
		public bool In(Point p1, Point p2)
		{
			// True only when this point lies strictly between p1 and p2 on a shared row or column.
			// The endpoints are excluded, and when p1 equals p2 nothing lies between them.
			return p1.X == p2.X && X == p1.X && Y > Math.Min(p1.Y, p2.Y) && Y < Math.Max (p1.Y, p2.Y) || 
			   p1.Y == p2.Y && Y == p1.Y && X > Math.Min(p1.X, p2.X) && X < Math.Max(p1.X, p2.X);
		}
		
		public static readonly Point Left = new Point(-1, 0);
		public static readonly Point Right = new Point(1, 0);
		public static readonly Point Up = new Point(0, -1);
		public static readonly Point Down = new Point(0, 1);
		public static readonly Point Zero = new Point(0, 0);
		public int X = 0;
		public int Y = 0;
	}
}
