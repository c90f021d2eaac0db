/*
 * Builds SQL Server connection strings; the record overload passes on its fields, and the other
 * overload uses master when no database is given.
 */
using System.Data.SqlClient;

namespace ElleLia 
{
    public class GetConnectionString 
    {
        public static string Execute(DBConnectionData dbData) {
            return Execute(dbData.Host, dbData.Port, dbData.User, dbData.Password, dbData.Database);
        }

        /// <summary>
        /// The builder quotes each value, so a ';' or '=' in an argument stays inside that value.
        /// </summary>
        public static string Execute(string host, string port, string user, string password, string database = "master") 
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = _GetServerAddress(host, port),
                InitialCatalog = database,
                UserID = user,
                Password = password
            }.ConnectionString;
        }

        /// <summary>
        /// The comma form selects the TCP port: host "srv" and port "1433" give "srv,1433".
        /// </summary>
        public static string _GetServerAddress(string host, string port)
        {
            return $"{host},{port}";
        }
    }
}
