using Starter.Library.CO.General;
using Starter.Library.CO.Synchronize;
using System;
using System.IO;
using Xunit;

namespace Starter.Tests
{
    [Collection("database")]
    public class ConfigurationTests
    {
        /// <summary>
        /// All tests in the collection read and overwrite this one file beside the test binaries.
        /// </summary>
        private static string IniPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Internal.ini");

        [Fact]
        public void ManagerSettingsAreWrittenToInternalIniAndReadBack()
        {
            // No database name is passed. Lojamix is expected to follow from the system name
            // alone.
            ConfigurationCO.SetManagerInfo("Moderniza", "127.0.0.1", 1433, "sa", "s3nh@");

            var manager = ConfigurationCO.GetManagerInfo();
            Assert.Equal(SyncCO.ESystem.Moderniza, manager.Name);
            Assert.Equal("Lojamix", manager.Database);
            // The port is read back as text, not as a number.
            Assert.Equal("1433", manager.Port);
            Assert.Equal("s3nh@", manager.Password);
            Assert.Contains("DbPassword=czNuaEA=", File.ReadAllText(IniPath));
            Assert.True(ConfigurationCO.ValidateManager());
            Assert.True(ConfigurationCO.Validate());
        }

        [Fact]
        public void MailPasswordIsStoredEncryptedAndReadWithTheSameKey()
        {
            ConfigurationCO.SetMailInfo("127.0.0.1", 2525, false, "pdv@example.com", "segredo");

            Assert.DoesNotContain("segredo", File.ReadAllText(IniPath));
            var mail = ConfigurationCO.GetMailInfo();
            Assert.Equal("segredo", mail.Password);
            Assert.Equal("2525", mail.Port);
            Assert.True(ConfigurationCO.ValidateMail());
        }

        [Fact]
        public void MissingKeysReadAsEmptyAndFailValidation()
        {
            // An empty host is enough to fail mail validation. An unknown group or key reads as an
            // empty string, not null.
            ConfigurationCO.WriteLocal("Mail", "MailHost", "");

            Assert.Equal(string.Empty, ConfigurationCO.ReadLocal("NoGroup", "NoKey"));
            Assert.False(ConfigurationCO.ValidateMail());
        }
    }
}
