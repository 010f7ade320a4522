using System.Configuration;

namespace MeasuringComponents.Properties
{
	/// <summary>
	/// The library's application-scoped settings; each default stands in the attribute above it.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static readonly Settings m_DefaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return m_DefaultInstance; }
		}

		/// <summary>
		/// Only pixels above this value count as loaded in the zone statistic.
		/// </summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("0")]
		public float NeutralValueForPressureAreaCalculation
		{
			get { return (float)this[nameof(NeutralValueForPressureAreaCalculation)]; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("True")]
		public bool UseBorderedZonesFont
		{
			get { return (bool)this[nameof(UseBorderedZonesFont)]; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("12")]
		public double ZonesFontSize
		{
			get { return (double)this[nameof(ZonesFontSize)]; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("White")]
		public System.Windows.Media.Color ZonesFontColor
		{
			get { return (System.Windows.Media.Color)this[nameof(ZonesFontColor)]; }
		}
	}
}
