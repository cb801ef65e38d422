/*
 * Reports whole seconds elapsed since the last call to Restart.
 */
using System;

namespace App.Timing
{
	internal class ElapsedTimer
	{
		internal int ElapsedSeconds
		{
			get
			{
				// Whole seconds since Restart: 90 s reads 90.
				return (int)DateTime.Now.Subtract(this.startTime).TotalSeconds;
			}
		}

		internal void Restart()
		{
			this.startTime = DateTime.Now;
		}

		private DateTime startTime;
	}
}
