/*
 * Looks up the logical name of a data or log file, either from a backup file with RESTORE
 * FILELISTONLY or from a live database's sys.database_files. Both methods open their own
 * connection, return the name from the first matching row, and return an empty string when nothing
 * matches.
 */
using System;
using System.Data.SqlClient;

namespace ElleLia 
{
    public enum LogicalNameType 
    {
        DATA, LOG
    }

    public class GetLogicalName {
        public static string GetFromBakFile(string bakFilePath, LogicalNameType logicalNameType, string host, string port, string user, string password) 
        {
            string connString = GetConnectionString.Execute(host, port, user, password);
            string logicalNameSql = "RESTORE FILELISTONLY FROM DISK = @bakFilePath;";
            string type = "";
            if (logicalNameType == LogicalNameType.DATA) {
                type = "D";
            }
            else {
                type = "L";
            }
            using (SqlConnection conn = new SqlConnection(connString))
            {   
                    conn.Open();

                    SqlCommand cmd = new SqlCommand(logicalNameSql, conn);
                    cmd.Parameters.AddWithValue("@bakFilePath", bakFilePath);

                    SqlDataReader rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        // In the file list, type "D" marks data files and "L" marks log files;
                        // when there are several data files, only the first one listed is
                        // returned.
                        if (rdr["Type"].ToString() == type)
                            return rdr.GetString(0);
                    }
                    rdr.Close();
            }
            return "";
        }

        public static string GetFromDatabase(string database, LogicalNameType logicalNameType, string host, string port, string user, string password)
        {
            // Connects to the named database itself, because sys.database_files only describes the
            // current database.
            string connString = GetConnectionString.Execute(host, port, user, password, database);
            
            string type = "";

            if (logicalNameType == LogicalNameType.DATA) {
                type = "ROWS";
            }
            else {
                type = "LOG";
            }

            // Only one of two fixed words is interpolated into the query, never caller input.
            string logicalNameSql = $@"
	            select 
		            name 
	            from 
		            sys.database_files
	            where
		            type_desc = '{type}'
            ";

            using (SqlConnection conn = new SqlConnection(connString))
            {   
                    conn.Open();

                    SqlCommand cmd = new SqlCommand(logicalNameSql, conn);

                    SqlDataReader rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        // The query has no ORDER BY, so when there are several files of this type,
                        // the one returned is whichever the server yields first.
                        return rdr.GetString(0);
                    }
                    rdr.Close();
            }
            return "";
        }
    }
}
