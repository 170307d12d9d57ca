/*
 * Keeps process-wide session state in one lazily created EnvironmentBO: the terminal id, the
 * logged user's data and permissions, and printer settings. LoggedUser and Printer are created
 * once in the private constructor and cannot be replaced from outside, though their own properties
 * can be set freely.
 */
using Starter.Library.BO.General;

namespace Starter.Library.BO.Lib
{
    public sealed class EnvironmentBO
    {
        private static EnvironmentBO _instance;
        public static EnvironmentBO Instance { get { if (_instance == null) { _instance = new EnvironmentBO(); } return _instance; } }
        public string TerminalId { get; set; }
        public UserEnvironment LoggedUser { get; private set; }
        public ConfigurationBO.Printer Printer { get; private set; }

        private EnvironmentBO() { LoggedUser = new UserEnvironment(); Printer = new ConfigurationBO.Printer(); }
    }
    /// <summary>
    /// Mirrors UserBO's fields, without Login, Password or Active.
    /// </summary>
    public sealed class UserEnvironment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Discount { get; set; }
        public bool CancelOperation { get; set; }
        public bool CancelItem { get; set; }
        public bool IsManager { get; set; }
    }
}
