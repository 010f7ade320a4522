/*
 * Checks that a value maps linearly from min..max onto 0..255, for example 15 in 10..20 to 127.5,
 * clamping outside that range.
 */
using Helpers;
using Xunit;

namespace MeasuringComponents.Tests
{
	public class ScalerTests
	{
		[Theory]
		[InlineData(10, 20, 15, 127.5f)]
		[InlineData(10, 20, 5, 0)]
		[InlineData(10, 20, 25, 255)]
		[InlineData(10, 10, 10, 0)]
		[InlineData(10, 10, 11, 255)]
		[InlineData(20, 10, 15, 0)]
		public void ScaleValue_MapsLinearlyOntoTheColourRampAndClampsToIt(float min, float max, float value, float expected)
		{
			Assert.Equal(expected, new Scaler(min, max).ScaleValue(value, 0, 255));
		}
	}
}
