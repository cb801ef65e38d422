using System;

namespace Selvaren.Service.Common
{
    /// <summary>
    /// زمان سنج می باشد
    /// </summary>
    class CustomTimeOut
    {
        /// <summary>
        /// زمان شروع می باشد
        /// </summary>
        private DateTime m_dtStartTime;

        /// <summary>
        /// ثانیه های گذشته
        /// </summary>
        internal int Seconds
        {
            // The cast truncates toward zero, so 2.9 elapsed seconds read as 2.
            get { return (int)DateTime.Now.Subtract(m_dtStartTime).TotalSeconds; }
        }

        /// <summary>
        /// شروع مجدد و زمان شروع ثبت می شود
        /// </summary>
        internal void Reset()
        {
            // Uses local time, so a clock change while timing shifts the elapsed count.
            m_dtStartTime = DateTime.Now;
        }
    }
}
