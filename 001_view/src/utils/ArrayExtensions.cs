using System.Collections.Generic;
using Match3Engine.Data;

namespace utils
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Column and row of the value in the matrix, (-1, -1) when it is not there
        /// </summary>
        public static Point CoordinatesOf<T>(this T[,] matrix, T value)
        {
            for (int x = 0; x < matrix.GetLength(0); x++)
            {
                for (int y = 0; y < matrix.GetLength(1); y++)
                {
                    if (EqualityComparer<T>.Default.Equals(matrix[x, y], value))
                    {
                        return new Point(x, y);
                    }
                }
            }
            return new Point(-1, -1);
        }
    }
}
