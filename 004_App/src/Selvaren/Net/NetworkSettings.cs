/*
 * Holds process-wide network settings in static fields, starting at a timeout of 20, a delay of
 * 100 and IsRunning true. Its NetworkDelay is a separate field from NetworkManager.NetworkDelay,
 * so setting one leaves the other unchanged.
 */
namespace Selvaren.Net
{
	public static class NetworkSettings
	{
		static NetworkSettings()
		{
			NetworkTimeout = 20;
			NetworkDelay = 100;
			IsRunning = true;
		}

		public static bool IsRunning
		{
			get
			{
				return NetworkSettings.isRunning;
			}
			set
			{
				NetworkSettings.isRunning = value;
			}
		}

		public static int NetworkTimeout
		{
			get
			{
				return NetworkSettings.networkTimeout;
			}
			set
			{
				NetworkSettings.networkTimeout = value;
			}
		}

		public static int NetworkDelay
		{
			get
			{
				return NetworkSettings.networkDelay;
			}
			set
			{
				NetworkSettings.networkDelay = value;
			}
		}

		private static bool isRunning;

		private static int networkTimeout;

		private static int networkDelay;
	}
}
