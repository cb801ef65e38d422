using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Sessions
{
	internal class WorkstationSession
	{
		internal lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB State
		{
			get
			{
				return this.state;
			}
			set
			{
				if (this.state != value)
				{
					this.state = value;
					if (this.state == lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB.Sent)
					{
						// Entering Sent restarts the timing, clears the previous result and the
						// response signal, and empties the receive buffer, so a new request never
						// sees data or a signal left from the last one. Re-assigning the same
						// state does none of this.
						this.sentTime = DateTime.Now;
						this.lastResult = Selvaren.Net.CommandResult.None;
						this.ResponseSignal.Reset();
						this.ReceivedBytes.Clear();
					}
				}
			}
		}

		internal List<byte> ReceivedBytes
		{
			get
			{
				return this.receivedBytes;
			}
			set
			{
				this.receivedBytes = value;
			}
		}

		/// <summary>
		/// Reads 0 whenever the state is anything other than Sent.
		/// </summary>
		internal int ElapsedSeconds
		{
			get
			{
				if (this.state == lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB.Sent)
				{
					// Only the Seconds component of the interval is returned, so it wraps to 0
					// every minute: 75 seconds after sending this reads 15.
					return DateTime.Now.Subtract(this.sentTime).Seconds;
				}
				return 0;
			}
		}

		internal AutoResetEvent ResponseSignal
		{
			get
			{
				return this.responseSignal;
			}
			set
			{
				this.responseSignal = value;
			}
		}

		public Selvaren.Net.CommandResult LastResult
		{
			get
			{
				return this.lastResult;
			}
			set
			{
				this.lastResult = value;
			}
		}

		public object UserData
		{
			get
			{
				return this.userData;
			}
			set
			{
				this.userData = value;
			}
		}

		internal WorkstationSession()
		{
			this.ReceivedBytes = new List<byte>();
			this.ResponseSignal = new AutoResetEvent(false);
			this.state = lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB.FillsSend;
			this.LastResult = Selvaren.Net.CommandResult.None;
		}

		internal void StartReceiving()
		{
			// Assigns the field directly, so the Sent side effects in the State setter do not run
			// here.
			this.state = lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB.Created;
			this.ReceivedBytes.Clear();
		}

		internal void Reset2()
		{
			this.state = lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB.FillsSend;
			this.ReceivedBytes.Clear();
		}

		/// <summary>
		/// True only in Created or FillsSend, the two states that StartReceiving and Reset2 leave
		/// behind.
		/// </summary>
		internal bool IsReady
		{
			get
			{
				return this.state == lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB.Created || this.state == lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB.FillsSend;
			}
		}

		private lc5htoC3oIO1xRNPXY.DS532kn7eIRFTqUTtB state;

		private DateTime sentTime;

		private List<byte> receivedBytes;

		private AutoResetEvent responseSignal;

		private Selvaren.Net.CommandResult lastResult;

		private object userData;
	}
}
