/*
 * Links one extra code string, of up to 20 characters, to a product by its id.
 */
namespace Starter.Library.BO.Logistics
{
    internal sealed class CodeBO
    {
        public const int CODE_LENGTH = 20;
        public int ProductId { get; set; }
        public string Code { get; set; }
    }
}
