/*
 * Lists the names of a table's indexes that are not primary keys, unique indexes or unique
 * constraints, in a table not shipped with the server. The query joins each index to its columns,
 * so an index over three columns (included columns count) comes back three times, and the ORDER BY
 * keeps those repeats together. An empty list is returned when nothing matches.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ElleLia
{
    public class GetIndexesNamesForTable
    {
        public List<string> Execute(string tableName, DBConnectionData dbData)
        {
            using (var connection = new SqlConnection(GetConnectionString.Execute(dbData.Host, dbData.Port, dbData.User, dbData.Password, dbData.Database)))
            {
                // Only t.name is compared, so same-named tables in different schemas all
                // contribute their indexes.
                var command = new SqlCommand(@"
                    SELECT IndexName = ind.name
                    FROM 
                        sys.indexes ind 
                    INNER JOIN 
                        sys.index_columns ic ON  ind.object_id = ic.object_id and ind.index_id = ic.index_id 
                    INNER JOIN 
                        sys.columns col ON ic.object_id = col.object_id and ic.column_id = col.column_id 
                    INNER JOIN 
                        sys.tables t ON ind.object_id = t.object_id 
                    WHERE 
                        ind.is_primary_key = 0 
                        AND ind.is_unique = 0 
                        AND ind.is_unique_constraint = 0 
                        AND t.is_ms_shipped = 0 
                        and t.name = @tableName
                    ORDER BY 
                        t.name, ind.name, ind.index_id, ic.is_included_column, ic.key_ordinal;
                ", connection);
                command.Parameters.AddWithValue("@tableName", tableName);

                connection.Open();

                var dataReader = command.ExecuteReader();

                var indexes = new List<string>();

                // This early return skips the explicit Close. Disposing the connection at the end
                // of the using closes the reader.
                if (!dataReader.HasRows)
                {
                    return indexes;
                }

                while (dataReader.Read())
                {
                    var index = dataReader.GetString(0);
                    indexes.Add(index);
                }

                dataReader.Close();

                return indexes;
            }
        }
    }
}
