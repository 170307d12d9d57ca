/*
 * Records one payment of an operation: its payment kind, its value and a change value.
 */
using Starter.Library.CO.Operations;

namespace Starter.Library.BO.Operations
{
    internal sealed class OperationPaymentBO
    {
        public int Id { get; set; }
        public int OperationId { get; set; }
        public OperationPaymentCO.EPayment Type { get; set; }
        public decimal Value { get; set; }
        public decimal ChangeValue { get; set; }
    }
}
