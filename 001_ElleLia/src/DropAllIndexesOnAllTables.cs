/*
 * Drops every index on every table of the database: for each quoted table name it lists the index
 * names and drops them one by one, each on its own connection. DropIndex swallows failures, so one
 * failed drop does not stop the loop.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ElleLia
{
    public class DropAllIndexesOnAllTables
    {
        public void Execute(DBConnectionData dbData)
        {
            List<string> tableNames = new ListAllTablesNames().Execute(dbData);

            foreach(string tableName in tableNames)
            {
                List<string> indexesNames = new GetIndexesNamesForTable().Execute(tableName, dbData);

                foreach(string indexName in indexesNames)
                {
                    new DropIndex().Execute(dbData, tableName, indexName);
                }
            }
        }
    }
}
