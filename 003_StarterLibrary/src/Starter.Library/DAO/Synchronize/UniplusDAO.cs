/*
 * Reads company, user, seller, customer, product and code data from an external PostgreSQL
 * database through DbPostgresBO, and maps each row to the library's BO objects. Each public method
 * builds its own connection object. Active flags are derived by inverting the inativo column. The
 * date filter compares timestamps for customers, but compares a millisecond count since Jan1st1970
 * for products and codes, computed by GetMilliseconds. GetProducts first resolves a company id so
 * it can pick company-specific prices, and GetCodes merges product codes with EAN rows into one
 * list.
 */
using Starter.Library.BO.General;
using Starter.Library.BO.Logistics;
using Starter.Library.BO.Lib;
using Starter.Library.BO.Persons;
using Starter.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Starter.Library.DAO.Synchronize
{
    internal static class UniplusDAO
    {
        /// <summary>
        /// Unix epoch in UTC, the base that GetMilliseconds counts from.
        /// </summary>
        private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Returns the first company that is not inactive with this text code, or null when there
        /// is none. Document and PostalCode go through FormatNumber with no length cut, and Phone
        /// goes through FormatPhone.
        /// </summary>
        public static CompanyBO GetCompany(ConfigurationBO.Manager managerInfo, string companyCode)
        {
            var database = new DbPostgresBO(managerInfo);
            var query = new StringBuilder();
            query.Append("SELECT id, nome, cnpj, email, telefone, cep, endereco, numero, complemento, bairro, cidade, estado FROM filial ");
            query.Append("WHERE codigo = @Code AND inativo = 0 LIMIT 1;");

            database.AddParameter("Code", companyCode);
            var table = database.Select(query.ToString(), true);

            CompanyBO company = null;
            if (table.Rows.Count > 0)
            {
                company = new CompanyBO
                {
                    Id = Convert.ToInt32(table.Rows[0]["id"]),
                    Name = FormatString(table.Rows[0]["nome"], CompanyBO.NAME_LENGTH),
                    Document = FormatNumber(table.Rows[0]["cnpj"]),
                    Email = FormatString(table.Rows[0]["email"], CompanyBO.EMAIL_LENGTH),
                    Phone = FormatPhone(table.Rows[0]["telefone"]),
                    PostalCode = FormatNumber(table.Rows[0]["cep"]),
                    Street = FormatString(table.Rows[0]["endereco"], CompanyBO.STREET_LENGTH),
                    Number = FormatString(table.Rows[0]["numero"], CompanyBO.NUMBER_LENGTH),
                    Complement = FormatString(table.Rows[0]["complemento"], CompanyBO.COMPLEMENT_LENGTH),
                    District = FormatString(table.Rows[0]["bairro"], CompanyBO.DISTRICT_LENGTH),
                    City = FormatString(table.Rows[0]["cidade"], CompanyBO.CITY_LENGTH),
                    State = FormatString(table.Rows[0]["estado"], CompanyBO.STATE_LENGTH)
                };
            }

            return company;
        }

        /// <summary>
        /// Only users that are not inactive and have PDV access are read, so Active is true for
        /// every returned user. IsManager comes from administrador and CancelOperation from
        /// supervisor. CancelItem is true for everyone.
        /// </summary>
        public static IEnumerable<UserBO> GetUsers(ConfigurationBO.Manager managerInfo)
        {
            var database = new DbPostgresBO(managerInfo);
            var query = new StringBuilder();
            query.Append("SELECT id, codigo, nome, inativo, senha, administrador, supervisor, percentualdesconto FROM usuario ");
            query.Append("WHERE inativo = 0 AND permiteacessarpdv = 1;");

            var table = database.Select(query.ToString(), true);
            var users = new List<UserBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                users.Add(new UserBO
                {
                    Id = Convert.ToInt32(row["id"]),
                    Active = Convert.ToBoolean(row["inativo"]) == false,
                    Login = FormatString(row["codigo"], UserBO.LOGIN_LENGTH),
                    Name = FormatString(row["nome"], UserBO.NAME_LENGTH),
                    Discount = Convert.ToDecimal(row["percentualdesconto"]),
                    Password = FormatString(row["senha"], UserBO.PASSWD_LENGTH),
                    IsManager = Convert.ToBoolean(row["administrador"]),
                    CancelOperation = Convert.ToBoolean(row["supervisor"]),
                    CancelItem = true
                });
            }

            return users;
        }

        /// <summary>
        /// Sellers are entities flagged representante that are not inactive. Code comes from the
        /// entity's codigo column.
        /// </summary>
        public static IEnumerable<SellerBO> GetSellers(ConfigurationBO.Manager managerInfo)
        {
            var database = new DbPostgresBO(managerInfo);
            var table = database.Select("SELECT id, codigo, inativo, nome FROM entidade WHERE representante = 1 AND inativo = 0;", true);
            var sellers = new List<SellerBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                sellers.Add(new SellerBO
                {
                    Id = Convert.ToInt32(row["id"]),
                    Code = FormatString(row["codigo"], SellerBO.CODE_LENGTH),
                    Active = Convert.ToBoolean(row["inativo"]) == false,
                    Name = FormatString(row["nome"], SellerBO.NAME_LENGTH)
                });
            }

            return sellers;
        }

        /// <summary>
        /// Customers are entities flagged as cliente or fabricante. Inactive ones are included,
        /// with Active set to false.
        /// </summary>
        public static IEnumerable<CustomerBO> GetCustomers(ConfigurationBO.Manager managerInfo, DateTime? filterDate)
        {
            var database = new DbPostgresBO(managerInfo);

            var query = new StringBuilder();
            query.Append("SELECT id, codigo, inativo, nome, cnpjcpf FROM entidade WHERE (cliente = 1 OR fabricante = 1) ");
            if (filterDate != null)
            {
                database.AddParameter("FilterDate", DateTime.Parse(filterDate.ToString()));
                // A row qualifies when either its alteration time or its inclusion time is on or
                // after the filter. So a recently created row counts even if its last change is
                // older.
                query.Append("AND ((datahoraalteracao IS NOT NULL AND datahoraalteracao >= @FilterDate) OR (datahorainclusao >= @FilterDate))");
            }

            var table = database.Select(query.ToString(), true);
            var customers = new List<CustomerBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                customers.Add(new CustomerBO
                {
                    Id = Convert.ToInt32(row["id"]),
                    Code = FormatString(row["codigo"], CustomerBO.CODE_LENGTH),
                    Active = Convert.ToBoolean(row["inativo"]) == false,
                    Name = FormatString(row["nome"], CustomerBO.NAME_LENGTH),
                    Document = FormatNumber(row["cnpjcpf"])
                });
            }

            return customers;
        }

        /// <summary>
        /// First resolves the company's id from its code, then clears parameters so "Code" is not
        /// carried into the product query. The price comes from formacaoprecoproduto for that
        /// company when such a row exists, and otherwise from the product's own price. If the code
        /// matches no company, Convert.ToInt32(null) gives 0, and the join then finds a company
        /// price only for rows with idfilial 0.
        /// </summary>
        public static IEnumerable<ProductBO> GetProducts(ConfigurationBO.Manager managerInfo, DateTime? filterDate, string companyCode)
        {
            var database = new DbPostgresBO(managerInfo);

            database.AddParameter("Code", companyCode);
            var companyIdResult = database.ExecuteScalar("SELECT id FROM filial WHERE codigo = @Code LIMIT 1;", false);
            database.ClearParameters();

            var query = new StringBuilder();
            query.Append("SELECT p.id, p.inativo, p.codigo, p.nome, u.codigo AS unidade, u.casasdecimais, ");
            query.Append("CASE WHEN f.preco is null THEN p.preco ELSE f.preco END as preco ");
            query.Append("FROM produto p ");
            query.Append("LEFT JOIN unidademedida u ON p.idunidademedida = u.id ");
            query.Append("LEFT JOIN formacaoprecoproduto f ON p.id = f.idproduto AND f.idfilial = @CompanyId ");
            // Only rows with tipo 'P' are read.
            query.Append("WHERE p.tipo = 'P' ");
            if (filterDate != null)
            {
                // currenttimemillis is compared with a millisecond count since the epoch, not with
                // a date.
                var millis = GetMilliseconds(filterDate.Value);
                database.AddParameter("FilterDate", millis);
                query.Append("AND p.currenttimemillis >= @FilterDate");
            }                

            // CompanyId is added after the text is built. It only needs to be present before
            // Select runs.
            database.AddParameter("CompanyId", Convert.ToInt32(companyIdResult));
            var table = database.Select(query.ToString(), true);
            var products = new List<ProductBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                products.Add(new ProductBO
                {
                    Id = Convert.ToInt32(row["id"]),
                    Active = Convert.ToBoolean(row["inativo"]) == false,
                    Code = FormatString(row["codigo"], ProductBO.CODE_LENGTH),
                    Name = FormatString(row["nome"], ProductBO.NAME_LENGTH),
                    Price = Convert.ToDecimal(row["preco"]),
                    Unit = FormatString(row["unidade"], ProductBO.UNIT_LENGTH),
                    DecimalPlaces = row.IsNull("casasdecimais") ? (short)0 : Convert.ToInt16(row["casasdecimais"])
                });
            }

            return products;
        }

        /// <summary>
        /// Builds one list from two sources: each product's own code from produto, and then active
        /// EANs from produtoean. The same ProductId can therefore occur several times.
        /// </summary>
        public static IEnumerable<CodeBO> GetCodes(ConfigurationBO.Manager managerInfo, DateTime? filterDate)
        {
            var database = new DbPostgresBO(managerInfo);
            var query = new StringBuilder();
            query.Append("SELECT id, codigo FROM produto WHERE tipo = 'P' ");
            if (filterDate != null)
            {
                var millis = GetMilliseconds(filterDate.Value);
                database.AddParameter("FilterDate", millis);
                query.Append("AND currenttimemillis >= @FilterDate");
            }                

            var table = database.Select(query.ToString(), false);
            // Parameters are cleared so the second query can add FilterDate again.
            database.ClearParameters();
            var codes = new List<CodeBO>(table.Rows.Count);
            foreach (DataRow row in table.Rows)
            {
                codes.Add(new CodeBO
                {
                    ProductId = Convert.ToInt32(row["id"]),
                    Code = FormatString(row["codigo"], CodeBO.CODE_LENGTH)
                });
            }

            query.Clear();
            query.Append("SELECT idproduto, ean FROM produtoean WHERE inativo = 0 ");
            if (filterDate != null)
            {
                var millis = GetMilliseconds(filterDate.Value);
                database.AddParameter("FilterDate", millis);
                query.Append("AND currenttimemillis >= @FilterDate");
            }

            var eanTable = database.Select(query.ToString(), true);
            // Capacity grows by the EAN count so the following adds do not reallocate.
            codes.Capacity += eanTable.Rows.Count;
            foreach (DataRow row in eanTable.Rows)
            {
                codes.Add(new CodeBO
                {
                    ProductId = Convert.ToInt32(row["idproduto"]),
                    Code = FormatString(row["ean"], CodeBO.CODE_LENGTH)
                });
            }

            return codes;
        }

        /// <summary>
        /// Uses the server's now() so timestamps follow the source database's clock.
        /// </summary>
        public static DateTime GetServerDate(ConfigurationBO.Manager managerInfo)
        {
            var database = new DbPostgresBO(managerInfo);
            return Convert.ToDateTime(database.ExecuteScalar("SELECT now();", true));
        }

        /// <summary>
        /// The database name is fixed to "unico". When host is an IP address, a failed 10-second
        /// ping returns false. Otherwise any exception while connecting or running the trivial
        /// statement yields false.
        /// </summary>
        public static bool TestConnection(string host, int port, string user, string passwd)
        {
            using var pingSender = new Ping();
            IPAddress.TryParse(host, out var ip);
            if (ip != null)
            {
                var response = pingSender.Send(ip, 10000);
                if (response.Status != IPStatus.Success)
                    return false;
            }

            try
            {
                var db = new DbPostgresBO(host, port, user, passwd, "unico");
                db.OpenConnection();
                db.ExecuteNonQuery("SELECT 1 + 1 AS result;", true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Converts to UTC first, so Local and Unspecified values are shifted by the local offset
        /// before the subtraction. A UTC value one second after Jan1st1970 gives 1000.
        /// </summary>
        private static long GetMilliseconds(DateTime date)
        {
            return (long)(date.ToUniversalTime() - Jan1st1970).TotalMilliseconds;
        }

        private static string FormatString(object value, int length)
        {
            return TextHelper.AdjustText(value.ToString(), length);
        }

        /// <summary>
        /// Passes the text through TextHelper.GetNumbers without a length limit, unlike
        /// FormatString.
        /// </summary>
        private static string FormatNumber(object value)
        {
            return TextHelper.GetNumbers(value.ToString());
        }

        /// <summary>
        /// A GetNumbers result of 10 characters or fewer becomes empty. Longer results drop their
        /// first character, so a 12-character result keeps 11.
        /// </summary>
        private static string FormatPhone(object value)
        {
            var phone = TextHelper.GetNumbers(value.ToString());
            if (phone.Length <= 10)
                return string.Empty;
            return phone.Substring(1).Trim();
        }
    }
}
