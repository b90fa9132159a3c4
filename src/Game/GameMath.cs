using System;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    /// <summary>
    /// Random rolls and small number helpers shared by the game logic.
    /// </summary>
    public static class GameMath
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Uniform whole number from min to max, both included; the bounds may come in either
        /// order.
        /// </summary>
        public static int Rand(int min, int max)
        {
            if (min > max)
            {
                int t = min;
                min = max;
                max = t;
            }
            return _random.Next(min, max + 1);
        }

        /// <summary>
        /// Uniform number between min and max.
        /// </summary>
        public static float Rand(float min, float max)
        {
            return min + (max - min) * Rand();
        }

        /// <summary>
        /// Uniform number from 0 (included) to 1 (excluded).
        /// </summary>
        public static float Rand()
        {
            return _random.NextSingle();
        }

        /// <summary>
        /// Drops the fraction.
        /// </summary>
        public static int Int(float value)
        {
            return (int)value;
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float ClampF(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// True with chance p (0.01 is 1%); p of 1 or more is always true.
        /// </summary>
        public static bool Percentage(float p)
        {
            return Rand() < p;
        }

        /// <summary>
        /// True with chance n in d; n of 0 or less never, n of d or more always.
        /// </summary>
        public static bool Rate(int n, int d)
        {
            return _random.Next(d) < n;
        }

        /// <summary>
        /// Draws an index of weights, each with a chance by its weight; negative weights count as
        /// 0, and all weights 0 give index 0.
        /// </summary>
        public static int Possibility(params int[] weights)
        {
            int total = weights.Sum(w => Math.Max(w, 0));
            if (total <= 0) return 0;
            int roll = _random.Next(total);
            for (int i = 0; i < weights.Length; i++)
            {
                roll -= Math.Max(weights[i], 0);
                if (roll < 0) return i;
            }
            return 0;
        }

        /// <summary>
        /// table[0] holds ascending upper bounds (included) and table[1] the results: gives the
        /// result of the first bound not below value, or the last result above the last bound.
        /// </summary>
        public static int Lookup(int[][] table, int value)
        {
            for (int i = 0; i < table[0].Length; i++)
            {
                if (value <= table[0][i]) return table[1][i];
            }
            return table[1][table[1].Length - 1];
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static int Max(params int[] values)
        {
            return values.Max();
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        /// <summary>
        /// The part of amount that can be taken from current without going below floor (never
        /// negative).
        /// </summary>
        public static int Cut(int current, int amount, int floor)
        {
            return Math.Max(0, Math.Min(amount, current - floor));
        }

        /// <summary>
        /// Uniform pick from items, which must not be empty.
        /// </summary>
        public static T RandomItem<T>(IEnumerable<T> items)
        {
            T[] array = items.ToArray();
            return array[_random.Next(array.Length)];
        }

        /// <summary>
        /// Score weight of a stat, growing with its square so that high stats count for more:
        /// 50 gives 250, 90 gives 810, 100 gives 1000.
        /// </summary>
        public static int ScoreProperty(this int stat)
        {
            return stat * stat / 10;
        }
    }
}
