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
            return
                $"data source = {_GetServerAddress(host, port)}; Initial Catalog = {database}; User ID = {user}; Password = {password}; connection timeout = 60";
        }

        /// <summary>
        /// The default port is left out; any other port is appended as "host,port".
        /// </summary>
        public static string _GetServerAddress(string host, string port)
        {
            return port == "1433" ? host ?? "" : $"{host},{port}";
        }
    }
}
