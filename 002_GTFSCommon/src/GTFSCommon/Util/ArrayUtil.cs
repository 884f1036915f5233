/*
 * Static helpers over integer and string lists and over two-dimensional arrays.
 */
using System;
using System.Collections.Generic;

namespace GTFSCommon.Util
{
    public class ArrayUtil
    {
        public static bool IsAllEqual(List<string> list)
        {
            // An empty list counts as all equal; neighbours are compared, so [a, a, b] fails at
            // the second pair.
            if (list.Count == 0)
            {
                return true;
            }
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i - 1] != list[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static int GetAverage(List<int> values)
        {
            int sum = 0;

            foreach (int value in values)
            {
                sum += value;
            }

            // Integer division truncates, so 1 and 2 average to 1; an empty list divides by zero.
            return sum / values.Count;
        }

        public static int GetMin(List<int> values)
        {
            // An empty list returns the start value 9999999, as does one whose values all exceed
            // it.
            int min = 9999999;

            foreach (int value in values)
            {
                if (min > value)
                {
                    min = value;
                }
            }

            return min;
        }

        public static int GetMax(List<int> values)
        {
            // An empty or all-negative list returns 0.
            int max = 0;

            foreach (int value in values)
            {
                if (max < value)
                {
                    max = value;
                }
            }

            return max;
        }

        /// <summary>
        /// 配列の先頭要素削除
        /// </summary>
        /// <param name="arr"></param>
        /// <returns>削除した配列</returns>
        public static Array StartPointChenge(Array arr)
        {
            int[] arrSize = { arr.GetLength(0), arr.GetLength(1) };

            Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arrSize);
            int min = arr.Length <= copy.Length ? arr.Length : copy.Length;
            // Copies in flat row-major order from the second element, so each element moves back
            // one slot and the last keeps the default: [[1,2],[3,4]] becomes [[2,3],[4,0]].
            Array.ConstrainedCopy(arr, 1, copy, 0, min - 1);

            return copy;
        }
    }
}
