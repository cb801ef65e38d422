using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Sessions
{
	/// <summary>
	/// Created: idle; CommandPending: a command is being filled or waits to be sent; Receiving:
	/// sent, waiting for the answer.
	/// </summary>
	internal enum BufferState
	{
		Created,
		CommandPending,
		Receiving
	}

	internal class WorkstationSession
	{
		internal BufferState State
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
					if (this.state == BufferState.Receiving)
					{
						// Entering Receiving restarts the timing, clears the previous result and the
						// response signal, and empties the buffer, so a new request never
						// sees data or a signal left from the last one. Re-assigning the same
						// state does none of this.
						this.sentTime = DateTime.Now;
						this.lastResult = Selvaren.Net.CommandResult.None;
						this.ResponseSignal.Reset();
						this.Buffer().Clear();
					}
				}
			}
		}

		internal List<byte> Buffer()
		{
			return this.buffer;
		}

		/// <summary>
		/// Reads 0 whenever the state is anything other than Receiving.
		/// </summary>
		internal int ElapsedSeconds
		{
			get
			{
				if (this.state == BufferState.Receiving)
				{
					// Whole seconds since sending: 75 seconds after sending this reads 75.
					return (int)DateTime.Now.Subtract(this.sentTime).TotalSeconds;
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
			this.buffer = new List<byte>();
			this.ResponseSignal = new AutoResetEvent(false);
			this.state = BufferState.CommandPending;
			this.LastResult = Selvaren.Net.CommandResult.None;
		}

		internal void EndCommand()
		{
			// Assigns the field directly, so the Receiving side effects in the State setter do not run
			// here.
			this.state = BufferState.Created;
			this.Buffer().Clear();
		}

		internal void BeginCommand()
		{
			this.state = BufferState.CommandPending;
			this.Buffer().Clear();
		}

		/// <summary>
		/// True only in Created or CommandPending, the two states that EndCommand and BeginCommand
		/// leave behind.
		/// </summary>
		internal bool IsReady
		{
			get
			{
				return this.state == BufferState.Created || this.state == BufferState.CommandPending;
			}
		}

		private BufferState state;

		private DateTime sentTime;

		private List<byte> buffer;

		private AutoResetEvent responseSignal;

		private Selvaren.Net.CommandResult lastResult;

		private object userData;
	}
}
