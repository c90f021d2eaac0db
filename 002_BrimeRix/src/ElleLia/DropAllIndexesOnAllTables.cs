/*
 * Drops, table by table, each index that GetIndexesNamesForTable reports, with each drop on its
 * own connection, and logs once per table. A name listed several times is simply dropped again,
 * and DropIndex discards that failure.
 */
using System.Data.SqlClient;

namespace ElleLia
{
    public class DropAllIndexesOnAllTables
    {
        public void Execute(DBConnectionData dbData)
        {
            new ListAllTablesNames()
                .Execute(dbData)
                .ForEach(tableName =>
                {
                    new GetIndexesNamesForTable().Execute(tableName, dbData)
                        .ForEach(indexName =>
                        {
                            new DropIndex()
                                .Execute(dbData, tableName, indexName);
                        });
                    
                    Logger.debug($"Indices para tabela {tableName} excluidos");
                });
        }
    }
}
