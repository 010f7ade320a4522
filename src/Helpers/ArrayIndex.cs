namespace Helpers
{
	public static class ArrayIndex
	{
		/// <summary>
		/// Index of the element (x, y) in an array stored row by row, width elements a row.
		/// </summary>
		public static int From2D(int x, int y, uint width)
		{
			return (int)(y * width + x);
		}
	}
}
