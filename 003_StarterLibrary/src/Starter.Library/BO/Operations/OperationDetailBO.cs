/*
 * Holds one item line of an operation, tied to it by OperationId and to a product by ProductId,
 * with quantity, price, discount, total and a cancellation flag. Total is stored here, not
 * computed.
 */
namespace Starter.Library.BO.Operations
{
    internal sealed class OperationDetailBO
    {
        public int Id { get; set; }
        public int OperationId { get; set; }
        public int ProductId { get; set; }
        public bool Canceled { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public decimal Total { get; set; }
    }
}
