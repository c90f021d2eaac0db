namespace ElleLia 
{
    public class GetConnectionString 
    {
        public static string Execute(DBConnectionData dbData) {
            return Execute(dbData.Host, dbData.Port, dbData.User, dbData.Password, dbData.Database);
        }

        /// <summary>
        /// Values are pasted in without escaping, so a ';' in any argument changes the connection
        /// string.
        /// </summary>
        public static string Execute(string host, string port, string user, string password, string database = "master") 
        {
            return $"Data Source={_GetServerAddress(host, port)};Initial Catalog={database};User ID={user}; Password={password}";
        }

        public static string _GetServerAddress(string host, string port)
        {
            // SQL Server takes "host,port" with a comma, not a colon.
            return $"{host},{port}";
        }
    }
}
