/*
 * Writes named polylines to a file through the native SkpExporter.dll. ExportPolylines first
 * checks availability. It then starts a native line for each polyline and adds its points, and
 * saves once at the end. LineCleanUp runs in the finally block, even when a step throws.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MelnoNo.DesktopViewer.Properties;
using Shared.Classes;

#endregion

namespace MelnoNo.DesktopViewer.Utils
{
	#region Classes

	public static class SkpExporter
	{
		[DllImport("SkpExporter.dll")]
		private static extern int TestAvailability();

		[DllImport("SkpExporter.dll")]
		private static extern int LineAddPoint(double dX, double dY, double dZ);

		[DllImport("SkpExporter.dll", CharSet = CharSet.Ansi)]
		private static extern int LineNew(string strName);

		[DllImport("SkpExporter.dll", CharSet = CharSet.Ansi)]
		private static extern int LineSaveFile(string strFilename);

		[DllImport("SkpExporter.dll")]
		private static extern int LineCleanUp();

		internal static void ExportPolylines(string strFilename, IList<Pair<string, IList<Coordinate>>> listLines)
		{
			try
			{
				int iResult = TestAvailability();
				// Codes -2, -3 and -5 throw the generic initialization message, and -4 adds the
				// missing-application hint. Any other non-zero code matches no case, and the
				// export continues.
				if (iResult != 0)
				{
					switch (iResult)
					{
						case -5:
						case -3:
						case -2:
							throw new Exception(Resources.strSkpExporterInitializationFailed);

						case -4:
							throw new Exception(Resources.strSkpExporterInitializationFailed + Environment.NewLine +
							                    Resources.strSkpApplicationMissingHint);
					}
				}

				foreach (Pair<string, IList<Coordinate>> line in listLines)
				{
					// Lines with fewer than two coordinates are skipped and never reach the native
					// side.
					if (line.value2.Count > 1)
					{
						LineNew(line.value1);
						foreach (Coordinate coordinate in line.value2)
						{
							LineAddPoint(Convert.ToDouble(coordinate.X), Convert.ToDouble(coordinate.Y), Convert.ToDouble(coordinate.Z));
						}
					}
				}

				LineSaveFile(strFilename);
			}
			finally
			{
				LineCleanUp();
			}
		}
	}

	#endregion
}
