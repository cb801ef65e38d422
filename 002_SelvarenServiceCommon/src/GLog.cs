using System;
using System.Windows.Forms;

namespace Selvaren.Service.Common
{
    /// <summary>
    /// لیست نما را مدیریت میکند
    /// </summary>
    public static class GLog
    {
        /// <summary>
        /// There is one shared target. Attach replaces any earlier one, and until a list box is
        /// attached, Log and Clear do nothing.
        /// </summary>
        private static ListBox _listBox;

        /// <summary>
        /// لیست باکس را به لاگ متصل می کند
        /// </summary>
        /// <param name="listBox">لیست باکسی که باید به آن متصل شود</param>
        public static void Attach(ListBox listBox)
        {
            _listBox = listBox;
        }
        /// <summary>
        /// تمام پیام ها را پاک می کند
        /// </summary>
        public static void Clear()
        {
            if (_listBox == null)
            {
                return;
            }
            // This touches Items without Invoke, so it must be called on the list box's UI thread.
            _listBox.Items.Clear();
        }
        /// <summary>
        /// پیام را همراه با آدرس ایستگاه در لاگ ثبت می کند
        /// </summary>
        /// <param name="ip">آدرس ایستگاه فعال</param>
        /// <param name="message">پیام مورد نظر</param>
        public static void Log(string ip, string message)
        {
            Log("[" + ip + "] - " + message);
        }
        /// <summary>
        /// ثبت می کند در لاگ
        /// </summary>
        /// <param name="message">پیام مورد نظر</param>
        public static void Log(string message)
        {
            // Blank or whitespace-only messages are dropped.
            if (_listBox == null || String.IsNullOrWhiteSpace(message))
            {
                return;
            }
            // Invoke runs on the UI thread and blocks the caller until the update is done. It
            // throws if the list box has no window handle.
            _listBox.Invoke(new Action(() =>
            {
                // Newest entries go on top and the oldest is dropped from the bottom, so the list
                // holds at most 101 entries.
                if (_listBox.Items.Count > 100)
                {
                    _listBox.Items.RemoveAt(_listBox.Items.Count - 1);
                }
                // Short time has no seconds, so entries within the same minute show the same
                // stamp.
                _listBox.Items.Insert(0, DateTime.Now.ToShortTimeString() + ": " + message.Trim());
            }));
        }
    }
}
