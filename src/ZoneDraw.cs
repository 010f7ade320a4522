namespace MeasuringComponents
{
	/// <summary>
	/// Which zones an image shows: none, only the zones set to be displayed, or all of them.
	/// </summary>
	public enum ZoneDraw
	{
		None,
		SelectedOnly,
		All
	}
}
