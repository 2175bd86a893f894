/*
 * Converts between DateTime and whole seconds since 1970-01-01; Now measures from the local clock
 * and rounds to the nearest second.
 */
using System;

namespace MelnoNo.BasicRuntime.Cache
{
	internal class Timestamp
	{
		internal static int Now
		{
			get
			{
				DateTime time = new DateTime(1970, 1, 1);
				return Convert.ToInt32((DateTime.Now - time).TotalSeconds);
			}
		}

		internal static DateTime TimeStampToDateTime(int timeStamp)
		{
			DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			time = time.AddSeconds((double)timeStamp);
			return time;
		}
	}
}
