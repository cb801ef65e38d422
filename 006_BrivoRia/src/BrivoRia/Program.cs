/*
 * Entry point: it returns at once when SingleInstance.EnsureSingleInstance refuses. Otherwise it
 * runs Form1 with visual styles until that form closes.
 */
using System;
using System.Windows.Forms;
using BrivoRia.Class;

namespace BrivoRia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            if (!SingleInstance.EnsureSingleInstance("BrivoRia"))
                return;
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
