/*
 * Holds a customer's active flag, code, name and document. The name is capped at 80 characters,
 * and the code and document at 14 each.
 */
namespace Starter.Library.BO.Persons
{
    internal sealed class CustomerBO
    {
        public const int NAME_LENGTH = 80;
        public const int CODE_LENGTH = 14;
        public const int DOCUMENT_LENGTH = 14;
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Document { get; set; }
    }
}
