using System;

namespace Match3Engine.Data
{
	[Serializable]
	public struct Point
	{
		public int x;
		public int y;

		public static readonly Point MinValue = new Point(int.MinValue, int.MinValue);

		public Point(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public int DistanceTo(Point other)
		{
			return Math.Abs(x - other.x) + Math.Abs(y - other.y);
		}

		public static Point operator +(Point a, Point b)
		{
			return new Point(a.x + b.x, a.y + b.y);
		}

		public static Point operator -(Point a, Point b)
		{
			return new Point(a.x - b.x, a.y - b.y);
		}

		public static bool operator ==(Point a, Point b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Point a, Point b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Point && this == (Point)obj;
		}

		public override int GetHashCode()
		{
			return x * 397 ^ y;
		}

		public override string ToString()
		{
			return string.Format("({0},{1})", x, y);
		}
	}
}
