using System;

namespace App.Timing
{
	internal class ElapsedTimer
	{
		internal int ElapsedSeconds
		{
			get
			{
				// Returns only the Seconds component, which wraps every minute (90 s reads 30).
				return DateTime.Now.Subtract(this.startTime).Seconds;
			}
		}

		internal void Restart()
		{
			this.startTime = DateTime.Now;
		}

		private DateTime startTime;
	}
}
