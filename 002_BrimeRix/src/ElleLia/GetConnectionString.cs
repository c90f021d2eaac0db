/*
 * Builds SQL Server connection strings with a 60-second connect timeout, either from a
 * DBConnectionData or from separate values, with the database defaulting to master.
 */
using System.Data.SqlClient;

namespace ElleLia
{
    public class GetConnectionString
    {
        public static string Execute(DBConnectionData dbData)
        {
            return
                Execute(dbData.Host, dbData.Port, dbData.User, dbData.Password, dbData.Database);
        }

        public static string Execute(string host, string port, string user, string password, string database = "master")
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = _GetServerAddress(host, port),
                InitialCatalog = database,
                UserID = user,
                Password = password,
                ConnectTimeout = 60
            }.ConnectionString;
        }

        /// <summary>
        /// Port 1433 gives the bare host, and a null host becomes empty. Any other port gives
        /// "host,port", so db1 with 1500 gives "db1,1500".
        /// </summary>
        public static string _GetServerAddress(string host, string port)
        {
            return port == "1433" ? host ?? "" : $"{host},{port}";
        }
    }
}
