/*
 * Groups the application's settings into nested holder classes, one per concern: printer, scale,
 * sale rules, scale-label codes, sale removal, management database, mail and export. The outer
 * class has no members of its own and only serves to group them.
 */
using Starter.Library.CO.Synchronize;

namespace Starter.Library.BO.General
{
    public sealed class ConfigurationBO
    {
        public sealed class Printer
        {
            public bool Active { get; set; }
            public string Name { get; set; }
        }
        /// <summary>
        /// Serial settings are kept as text. BalanceCO parses Bps and DataBits with int.Parse, and
        /// Parity and StopBits with Enum.Parse against the System.IO.Ports enums. Text that does
        /// not parse makes a weighing return false with weight 0.
        /// </summary>
        public sealed class Balance
        {
            public bool Active { get; set; }
            public string Model { get; set; }
            public string Port { get; set; }
            public string Bps { get; set; }
            public string DataBits { get; set; }
            public string Parity { get; set; }
            public string StopBits { get; set; }
        }
        public sealed class Sale
        {
            public bool RequireSeller { get; set; }
            public bool SaleByWeight { get; set; }
            public bool SellInactiveProduct { get; set; }
            public bool OptionalPrint { get; set; }
        }
        public sealed class BalanceTag
        {
            public bool SellByWeight { get; set; }
            public string DigitIdentifier { get; set; }
            public string CodeSize { get; set; }
        }
        /// <summary>
        /// IgnoreIndex is an integer setting with no range enforced here.
        /// </summary>
        public sealed class SaleRemove
        {
            public bool Active { get; set; }
            public int IgnoreIndex { get; set; }
        }
        /// <summary>
        /// DbSqlServerBO and DbPostgresBO parse Port with int.Parse in their constructors, so
        /// non-numeric text throws there. The Postgres class ignores Database and uses a fixed name
        /// instead.
        /// </summary>
        public sealed class Manager
        {
            /// <summary>
            /// Name is an enum value, not free text.
            /// </summary>
            public SyncCO.ESystem Name { get; set; }
            public string Host { get; set; }
            public string Port { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
            public string Database { get; set; }
        }
        /// <summary>
        /// Port is kept as text, and UseSsl is a separate flag rather than part of the port
        /// setting.
        /// </summary>
        public sealed class Mailer
        {
            public string Host { get; set; }
            public string Port { get; set; }
            public bool UseSsl { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
        }
        public sealed class Export
        {
            public bool Active { get; set; }
            public string Location { get; set; }
        }
    }
}
