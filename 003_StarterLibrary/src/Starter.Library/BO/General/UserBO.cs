/*
 * Holds a user account: login, display name, password text, a discount value and permission flags.
 * Login, name and password have maximum lengths of 10, 60 and 255 characters.
 */
namespace Starter.Library.BO.General
{
    internal sealed class UserBO
    {
        public const int LOGIN_LENGTH = 10;
        public const int NAME_LENGTH = 60;
        public const int PASSWD_LENGTH = 255;
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Login { get; set; }
        public string Name { get; set; }
        public decimal Discount { get; set; }
        public string Password { get; set; }
        public bool CancelOperation { get; set; }
        public bool CancelItem { get; set; }
        public bool IsManager { get; set; }
    }
}
