/*
 * Holds the header of one operation: the user, an optional customer and seller (null when absent),
 * its type, a cancellation flag, a discount and the creation time.
 */
using System;
using Starter.Library.CO.Operations;

namespace Starter.Library.BO.Operations
{
    internal sealed class OperationBO
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int? CustomerId { get; set; }
        public int? SellerId { get; set; }
        public OperationCO.EOperation Type { get; set; }
        public bool Canceled { get; set; }
        public decimal Discount { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
