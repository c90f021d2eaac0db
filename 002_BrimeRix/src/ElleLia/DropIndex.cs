/*
 * Drops one index by name from a dbo table of the given database, and discards any error the DROP
 * raises.
 */
using System;
using System.Data.SqlClient;

namespace ElleLia
{
    public class DropIndex
    {
        public void Execute(DBConnectionData dbData, string tableName, string indexName)
        {
            var connectionString = GetConnectionString.Execute(
                dbData.Host,
                dbData.Port,
                dbData.User,
                dbData.Password,
                dbData.Database
            );

            // Wraps a name in brackets and doubles any ], so names with spaces or brackets stay
            // one identifier. A null name gives [].
            string quote(string name) => "[" + name?.Replace("]", "]]") + "]";
            
            using (var connection = new SqlConnection(connectionString))
            {
                var command =
                    new SqlCommand(
                        $"DROP INDEX {quote(indexName)} ON {quote(dbData.Database)}.dbo.{quote(tableName)}",
                        connection);
                
                connection.Open();
                
                // Only errors from the DROP itself are swallowed. A failed connection Open still
                // throws to the caller.
                try
                {
                    command.ExecuteNonQuery();   
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
