/*
 * Decides whether the server behind a connection is SQL Server 2016 or later. It reads @@version
 * and takes the four-digit number that follows "Microsoft SQL Server". Text without that pattern
 * raises CannotDetermineSqlServerVersionException.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace ElleLia
{
    public class SqlServerVersion
    {
        public class CannotDetermineSqlServerVersionException : Exception {}
        
        public static Boolean AboveOrEqual2016(DBConnectionData dbData)
        {
            using (var connection = new SqlConnection(
                GetConnectionString.Execute(dbData)
            ))
            {
                connection.Open();

                string selectVersionResult = new SqlCommand("select @@version", connection).ExecuteScalar() as string;

                Match match = new Regex("Microsoft SQL Server ([0-9]{4})").Match(selectVersionResult);

                if (!match.Success)
                {
                    throw new CannotDetermineSqlServerVersionException();
                }
                
                // The regex admits only four digits, so int.Parse cannot fail here. For example,
                // 2019 gives true and 2014 gives false.
                return int.Parse(match.Groups[1].Value) >= 2016;
                
            }
        }
    }
}
