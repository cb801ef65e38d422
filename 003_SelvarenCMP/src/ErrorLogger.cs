/*
 * Appends a timestamped line to a per-address log file in the user's documents folder, writing a
 * header first when the file is new.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace Selvaren.CMP{
    public class ErrorLogger{
        public static void Log(string ip,string header,string content){
            string fileName = String.Format(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CMP_{0}.txt"), ip.Replace('.', '_'));
            bool newFile = false;
            if (!File.Exists(fileName))
                newFile = true;
            TextWriter tw = File.AppendText(fileName);
            if(newFile){
                header += "\r\n";
                tw.WriteLine(header);
            }
            // Each entry reads "[content] time".
            tw.WriteLine(String.Format("[{0}] {1}", content, DateTime.Now.ToString()));
            tw.Close();
        }
    }
}
