using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Logistics;
using Starter.Library.CO.Persons;
using System;
using Xunit;

namespace Starter.Tests
{
    [Collection("database")]
    public class LookupTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from the reset rows.
        /// </summary>
        public LookupTests() { Database.Reset(); }

        [Fact]
        public void ActiveUsersWithTheAllOperatorsRowAndTheLoggedUser()
        {
            var users = UserCO.GetActives(true);
            Assert.Equal("(Todos os operadores)", users.Rows[0]["Name"]);
            Assert.Equal(3, users.Rows.Count);
            Assert.Equal("Ana Gerente", users.Rows[1]["Name"]);

            EnvironmentCO.SetLoggedUser(2);
            Assert.Equal("Bruno Caixa", EnvironmentCO.GetLoggedUser().Name);
            Assert.False(EnvironmentCO.GetLoggedUser().IsManager);
            Assert.True(EnvironmentCO.GetLoggedUser().CancelItem);
            // An unknown user id throws ExceptionCO.
            Assert.Throws<ExceptionCO>(() => EnvironmentCO.SetLoggedUser(99));
        }

        [Fact]
        public void ProductsCustomersSellersAndBarcodesAreFound()
        {
            // Name search matches part of the name, ignoring case. With true only active products
            // are returned, 2 of the 3.
            Assert.Equal("Arroz 5kg", ProductCO.Find("", "arroz", true).Rows[0]["Name"]);
            Assert.Equal(2, ProductCO.Find("", "", true).Rows.Count);
            Assert.Equal(3, ProductCO.Find("", "", false).Rows.Count);
            Assert.Equal("Queijo", ProductCO.Find("101", "", true).Rows[0]["Name"]);
            Assert.Equal("Cliente Silva", CustomerCO.Find("", "silva").Rows[0]["Name"]);
            // An unknown code gives an empty table, not an exception.
            Assert.Equal(0, CustomerCO.Find("99", "").Rows.Count);
            // Only seller 7 is active.
            Assert.Equal(1, SellerCO.GetEnabled().Rows.Count);
            Assert.Equal("Vera Vendedora", SellerCO.Find("7", "").Rows[0]["Name"]);

            // The barcode lookup brings the product's name and price. An unknown code gives zero
            // rows.
            var code = CodeCO.GetSingleWithProduct("7891000100103");
            Assert.Equal("Arroz 5kg", code.Rows[0]["Name"]);
            Assert.Equal(25.90m, Convert.ToDecimal(code.Rows[0]["Price"]));
            Assert.Equal(0, CodeCO.GetSingleWithProduct("000").Rows.Count);
        }

        [Fact]
        public void CompanyAndInternalValues()
        {
            Assert.Equal("12345678000199", CompanyCO.GetSingle().Rows[0]["Document"]);

            // A key never written reads as an empty string.
            Assert.Equal(string.Empty, InternalCO.GetValue(InternalCO.EInternal.StatusLink));
            InternalCO.InsertOrUpdate(InternalCO.EInternal.StatusLink, "1");
            // Writing the same key again updates it in place, so Internal keeps a single row.
            InternalCO.InsertOrUpdate(InternalCO.EInternal.StatusLink, "0");
            Assert.Equal("0", InternalCO.GetValue(InternalCO.EInternal.StatusLink));
            Assert.Equal(1L, Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM [Internal]")));
        }

        [Fact]
        public void AuthenticationOfModernizaUsers()
        {
            Database.UseModerniza();
            // The out value is the user's Id. Unknown login, inactive user and wrong password each
            // give their own result.
            Assert.Equal(UserCO.EAuthentication.Success, UserCO.Authenticate("ana", "123456", out var userId));
            Assert.Equal(1, userId);
            Assert.Equal(UserCO.EAuthentication.Unknown, UserCO.Authenticate("zeca", "123456", out _));
            Assert.Equal(UserCO.EAuthentication.InactiveUser, UserCO.Authenticate("carla", "123456", out _));
            Assert.Equal(UserCO.EAuthentication.InvalidPassword, UserCO.Authenticate("bruno", "654321", out _));
        }

        [Fact]
        public void AuthenticationOfUniplusUsersWithBCrypt()
        {
            // Under Uniplus the stored password is checked as BCrypt. The first hash is refused
            // for this password, while a hash made from it passes. Port 5432 only goes into the
            // settings.
            ConfigurationCO.SetManagerInfo("Uniplus", "127.0.0.1", 5432, "starter", "starter");
            Database.Execute("UPDATE [User] SET [Password] = '$2a$10$N9qo8uLOickgx2ZMRZoMyeIjZAgcfl7p92ldGxad68LJZdL17lhWy' WHERE Id = 2");
            Assert.Equal(UserCO.EAuthentication.InvalidPassword, UserCO.Authenticate("bruno", "123456", out _));
            Database.Execute($"UPDATE [User] SET [Password] = '{BCrypt.Net.BCrypt.HashPassword("123456")}' WHERE Id = 2");
            Assert.Equal(UserCO.EAuthentication.Success, UserCO.Authenticate("bruno", "123456", out _));
        }
    }
}
