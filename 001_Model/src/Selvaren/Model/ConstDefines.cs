/*
 * Named byte codes for user roles: 0 is an administrator and 2 a normal user.
 */
namespace Selvaren.Model
{
    public static class ConstDefines
    {
        /// <summary>
        /// Values of netUser.Role.
        /// </summary>
        public static class UserRole
        {
            public const byte AdminUser = 0;
            public const byte NormalUser = 2;
        }
    }
}
