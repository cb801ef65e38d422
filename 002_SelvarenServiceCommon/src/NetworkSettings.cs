namespace Selvaren.Service.Common
{
    /// <summary>
    /// تنظیمات مربوط به شبکه را برای ایستگاه کاری تنظیم می کند
    /// </summary>
    public static class NetworkSettings
    {
        /// <summary>
        /// مهلت رفت و برگشت شبکه را به ثانیه مشخص می کند
        /// </summary>
        public static int NetworkTimeout { get; set; }
        /// <summary>
        /// تاخیر شبکه را به میلی ثانیه مشخص می کند
        /// </summary>
        public static int NetworkDelay { get; set; }

        /// <summary>
        /// تنظیمات پیش فرض شبکه را انجام می دهد
        /// </summary>
        static NetworkSettings()
        {
            // Timeout is in seconds and delay in milliseconds. These defaults apply before any
            // member is first read.
            NetworkTimeout = 20; // مدت زمان رفت برگشت به صورت پیش فرض در نظر گرفته شده
            NetworkDelay = 100; // تاخیر پیش فرض
            IsRunning = true;
        }

        public static bool IsRunning { get; set; }
    }
}
