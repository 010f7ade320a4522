using System.Collections.Generic;

namespace Helpers
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// True when at least one element of the array equals the value.
		/// </summary>
		public static bool IfAny<T>(this T[] array, T value)
		{
			foreach (T element in array)
			{
				if (EqualityComparer<T>.Default.Equals(element, value))
				{
					return true;
				}
			}
			return false;
		}
	}
}
