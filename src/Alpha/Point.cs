using System;

namespace Alpha
{
    /// <summary>
    /// A cell coordinate; equal when X and Y are.
    /// </summary>
    [Serializable]
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
