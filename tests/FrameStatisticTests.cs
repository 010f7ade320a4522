/*
 * Checks how a frame's per-sensor statistic derives minimum, maximum, average, pressure sum and
 * load area from one sensor's readings, and how lower thresholds and a multiplier mask change
 * them.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using Xunit;

namespace MeasuringComponents.Tests
{
	public class FrameStatisticTests
	{
		private static FrameStatistic StatisticOf(float[] values, SensorThresholdParameters thresholds = null, bool calculateWithThresholds = false, uint surfaceAreaInMM2 = 0, float[] multiplierMask = null)
		{
			// The readings under test sit at index 1, after another sensor's, so results must come
			// from that sensor alone.
			MatrixSensorsAnalyseFrame frame = new MatrixSensorsAnalyseFrame(new[] { new float[] { 9, 9 }, values }, 0, 100);
			return frame.GetSensorFrameStatistic(1, 1, thresholds, calculateWithThresholds, surfaceAreaInMM2, multiplierMask);
		}

		[Fact]
		public void GetSensorFrameStatistic_ReturnsTheStatisticOfTheSensorsReadings()
		{
			FrameStatistic statistic = StatisticOf(new float[] { 0, 2, 4, 6 }, surfaceAreaInMM2: 200);

			Assert.Equal(0, statistic.MinValue);
			Assert.Equal(6, statistic.MaxValue);
			Assert.Equal(3, statistic.AvgValue);
			Assert.Equal(12, statistic.PressureSum);
			// Three of four readings are above zero, giving 75 percent, and 75 percent of 200 mm²
			// gives 150.
			Assert.Equal(75, statistic.LoadAreaPerc);
			Assert.Equal(150, statistic.LoadAreaMM2);
		}

		[Fact]
		public void GetSensorFrameStatistic_GivesNullForAnIndexOutOfRangeOrNoReadings()
		{
			MatrixSensorsAnalyseFrame frame = new MatrixSensorsAnalyseFrame(new[] { new float[] { 1 }, new float[0] }, 0, 100);

			Assert.Null(frame.GetSensorFrameStatistic(-1, 0, null));
			Assert.Null(frame.GetSensorFrameStatistic(2, 0, null));
			// Index 1 exists but holds no readings, which also yields null.
			Assert.Null(frame.GetSensorFrameStatistic(1, 0, null));
		}

		[Fact]
		public void Thresholds_CountValuesAtOrBelowTheLowerThresholdAsNoLoad_OnlyWhenAskedForAndGiven()
		{
			float[] values = { 1, 2, 3, 5 };
			SensorThresholdParameters thresholds = new SensorThresholdParameters { LowerThreshold = 2 };

			FrameStatistic withThresholds = StatisticOf(values, thresholds, true);
			Assert.Equal(0, withThresholds.MinValue);
			Assert.Equal(8, withThresholds.PressureSum);
			// With a lower threshold of 2, the readings 1 and 2 count as zero: 3 + 5 = 8, and two
			// of four cells are loaded.
			Assert.Equal(50, withThresholds.LoadAreaPerc);

			// The flag is set after construction, so switching it back changes the results.
			withThresholds.CalculateWithThresholds = false;
			Assert.Equal(11, withThresholds.PressureSum);
			Assert.Equal(100, withThresholds.LoadAreaPerc);

			Assert.Equal(11, StatisticOf(values, null, true).PressureSum);
		}

		[Theory]
		[InlineData(new float[] { 2, 2, 3, 1 }, 19)]
		[InlineData(new float[] { 0, 2, 3, 1 }, 10)]
		[InlineData(new float[] { 2, 2 }, 10)]
		[InlineData(null, 10)]
		public void MultiplierMask_IsAppliedOnlyWhenOfTheValuesLengthAndNotTheDefault(float[] multiplierMask, float expectedSum)
		{
			// The mask {2,2,3,1} weights the sum to 2 + 4 + 9 + 4 = 19; the other masks leave the
			// plain 1 + 2 + 3 + 4 = 10.
			FrameStatistic statistic = StatisticOf(new float[] { 1, 2, 3, 4 }, multiplierMask: multiplierMask);

			Assert.Equal(expectedSum, statistic.PressureSum);
		}

		[Fact]
		public void LoadArea_IsAWholeNumberPercentageOfTheCellsAndItsShareOfTheSurface()
		{
			FrameStatistic statistic = StatisticOf(new float[] { 0, 7, 0 }, surfaceAreaInMM2: 1000);

			// One of three cells gives 33 percent, rounded down, and the area uses that whole
			// percent: 330, not 333.
			Assert.Equal(33, statistic.LoadAreaPerc);
			Assert.Equal(330, statistic.LoadAreaMM2);
		}
	}
}
