/*
 * Holds a seller's active flag, code and name, capped at 14 and 80 characters.
 */
namespace Starter.Library.BO.Persons
{
    internal sealed class SellerBO
    {
        public const int NAME_LENGTH = 80;
        public const int CODE_LENGTH = 14;
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
