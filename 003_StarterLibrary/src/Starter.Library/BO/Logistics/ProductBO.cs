/*
 * Holds a product's catalog data: active flag, code, name, price, unit of measure and a count of
 * decimal places. Code, name and unit have maximum lengths of 20, 80 and 3 characters.
 */
namespace Starter.Library.BO.Logistics
{
    internal sealed class ProductBO
    {
        public const int CODE_LENGTH = 20;
        public const int NAME_LENGTH = 80;
        public const int UNIT_LENGTH = 3;
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string Unit { get; set; }
        public short DecimalPlaces { get; set; }
    }
}
