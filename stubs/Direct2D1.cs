// Stand-in for the Direct2D1 value types of the Windows API Code Pack (DirectX), which no
// package registry serves: only the members that the library calls.
namespace Microsoft.WindowsAPICodePack.DirectX.Direct2D1
{
	/// <summary>
	/// A point of two float coordinates.
	/// </summary>
	public struct Point2F
	{
		public float X;
		public float Y;

		public Point2F(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// A point of two unsigned whole-number coordinates.
	/// </summary>
	public struct Point2U
	{
		public uint X;
		public uint Y;

		public Point2U(uint x, uint y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// A size of two unsigned whole numbers.
	/// </summary>
	public struct SizeU
	{
		public uint Width;
		public uint Height;

		public SizeU(uint width, uint height)
		{
			Width = width;
			Height = height;
		}
	}
}
