using System;
using System.Diagnostics;

namespace VisuPress.Logging
{
	public static class Logger
	{
		/// <summary>
		/// Writes the message and the exception to the trace listeners as an error.
		/// </summary>
		public static void LogException(string message, Exception ex)
		{
			Trace.TraceError("{0} {1}", message, ex);
		}
	}
}
