/*
 * Keeps a second copy of the application from running through a named system mutex: if another
 * process already created that mutex, a stop-icon message box appears and false is returned.
 */
using System.Threading;
using ResourceStrings;

namespace BrivoRia.Class
{
    public class SingleInstance
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced for the life of the process.
        /// </summary>
        static Mutex instanceMutex;
        internal static bool EnsureSingleInstance(string name)
        {
            bool createdNew;
            instanceMutex = new Mutex(true, name, out createdNew);
            if (!createdNew)
            {
                System.Windows.Forms.MessageBox.Show(StringTable.Get(1633171692 ^ 1633167058), StringTable.Get(2111160626 ^ 2111168446), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }
    }
}
