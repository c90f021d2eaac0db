/*
 * Returns the names of the tables and views that information_schema.tables lists in a database,
 * without schema prefixes. The query runs in the database itself and keeps only rows whose
 * TABLE_CATALOG equals the given name. Same-named objects in different schemas therefore appear
 * more than once, which callers see as repeated names.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ElleLia
{
    public class ListAllTablesNames
    {
        public List<string> Execute(DBConnectionData dbData)
        {
            using (var connection = new SqlConnection(GetConnectionString.Execute(dbData.Host, dbData.Port, dbData.User, dbData.Password, dbData.Database)))
            {
                var command = new SqlCommand(@"SELECT 
                    TABLE_NAME
                FROM
                    information_schema.tables
                where TABLE_CATALOG  = @database", connection);
                command.Parameters.AddWithValue("@database", dbData.Database);

                connection.Open();

                var dataReader = command.ExecuteReader();

                var listaTabelas = new List<string>();

                // Returns an empty list when nothing matches. The open reader is closed when the
                // using disposes the connection.
                if (!dataReader.HasRows)
                {
                    return listaTabelas;
                }

                while (dataReader.Read())
                {
                    var tableName = dataReader.GetString(0);
                    listaTabelas.Add(tableName);
                }

                return listaTabelas;
            }
        }
    }
}
