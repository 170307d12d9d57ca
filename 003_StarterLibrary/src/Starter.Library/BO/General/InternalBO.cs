/*
 * A single key-value pair, keyed by an InternalCO.EInternal enum member and holding a string
 * value.
 */
using Starter.Library.CO.General;

namespace Starter.Library.BO.General
{
    internal sealed class InternalBO
    {
        public InternalCO.EInternal Key { get; set; }
        public string Value { get; set; }
    }
}
