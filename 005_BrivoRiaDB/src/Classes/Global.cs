/*
 * Holds a process-wide connection string in a static field, which stays null until some code
 * assigns it.
 */
namespace BrivoRia.DB.Classes
{
    public class Global
    {
        #region Connectionstrings
        private static string connectionString = null;
        public static string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;
            }
        }
        #endregion
    }
}
