namespace Selvaren.Model
{
    /// <summary>
    /// User information.
    /// </summary>
    public class netUser
    {
        private string userName;
        private string password;
        private byte role;
        /// <summary>
        /// User name.
        /// </summary>
        public string UserName
        {
            get => userName;
            set
            {
                // Names of 30 or more characters are cut to 29, so the stored name is never longer
                // than 29. A null value throws.
                if (value.Length >= 30)
                    userName = value.Substring(0, 29);
                else
                    userName = value;
            }
        }

        /// <summary>
        /// User password.
        /// </summary>
        public string Password
        {
            get => password;
            set => password = value;
        }
        /// <summary>
        /// User role
        /// 0 = Admin, 1 = Manager , 2 = Seller
        /// </summary>
        public byte Role
        {
            get => role;
            set => role = value;
        }


    }
}
