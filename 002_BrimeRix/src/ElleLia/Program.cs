/*
 * Entry point for a command-line tool that backs up, restores or clones a SQL Server database.
 * Main parses the arguments and stops after printing help or an argument error. Otherwise it fills
 * missing values with defaults, echoes them with the password masked, and runs the action named by
 * the first word. The clone action copies the database under a new random name, snapshots that
 * copy, and prints both names on the last two lines of output.
 */
using System.Data.SqlClient;
using System;
using System.IO.Compression;

namespace ElleLia
{
    class Program
    {

        private static string getBaseFolder()
        {
            return @"c:\mu-dbs";
        }

        private static string getSampleDatabasePath()
        {
            return getBaseFolder() + @"\sample-database.bak";
        }

        static void Main(string[] args)
        {

            var argsObj = ParseArguments.GetArguments(args);
            var accao = ParseArguments.GetAction(args);

            // --help takes precedence over everything, even a missing or unknown action.
            if (argsObj.ContainsKey("help"))
            {
                Console.WriteLine(@"Uso:
        BrimeRix <acao> <argumento=valor>
        acao        backup, restore ou clone
        argumentos:
            --help                  Imprimir esta ajuda
            --database              Nome do banco (padrão banco_base_mu)
            --user                  Usuário (padrão sa)
            --password              Senha
            --host                  Host (padrão 127.0.0.1)
            --port                  Porta (padrão 1433) 
            --bak-file              Endereco do arquivo .bak que sera feito backup ou restauracao
            ");
                return;
            }

            var errorInArgs = CheckArguments.Execute(argsObj);

            if (!string.IsNullOrEmpty(errorInArgs))
            {
                Console.WriteLine(errorInArgs);
                return;
            }

            var host = argsObj.ContainsKey("host") ? argsObj["host"] : "127.0.0.1";
            var port = argsObj.ContainsKey("port") ? argsObj["port"] : "1433";
            var database = argsObj.ContainsKey("database") ? argsObj["database"] : "banco_base_mu";
            var password = argsObj.ContainsKey("password") ? argsObj["password"] : "";
            var user = argsObj.ContainsKey("user") ? argsObj["user"] : "sa";
            var bakFile = argsObj.ContainsKey("bak-file") ? argsObj["bak-file"] : "None";

            Console.WriteLine("acao: " + accao);
            Console.WriteLine("host: " + host);
            Console.WriteLine("port: " + port);
            Console.WriteLine("database: " + database);
            Console.WriteLine("user: " + user);
            Console.WriteLine("password: " + (string.IsNullOrEmpty(password) ? "" : "********"));
            Console.WriteLine("bakFile: " + bakFile);

            // Any action other than backup, restore or clone matches no branch, so the run ends
            // after printing the settings.
            if (accao == "backup")
            {
                DoBackup.Execute(host, port, database, user, password, bakFile);
            }
            else if (accao == "restore")
            {
                DoRestore.Execute(host, port, database, user, password, bakFile);
            }
            else if (accao == "clone")
            {
                // Five random characters are appended, as in banco_base_mu_K3Z9Q, so repeated
                // clones of one database are unlikely to collide.
                var generatedDatabaseName = $"{database}_{new GenerateRandomString().Execute(5)}";
                var snapshotName = "";

                var tempo = new MeasureExecutionTime().Execute(() =>
                {
                    new CloneDatabase()
                        .Execute(host, port, user, password, database, generatedDatabaseName);

                    // The snapshot is taken of the new copy, not the source, with its own timing
                    // off because the whole block is already timed.
                    snapshotName = new CreateSnapshot()
                        .Execute(new DBConnectionData()
                        {
                            Host = host,
                            Database = generatedDatabaseName,
                            Password = password,
                            Port = port,
                            User = user
                        }, false);
                });

                Logger.debug("Tempo para preparacao da automacao: " + new GetHumanReadableTime().Execute(tempo));

                // The copy's name and its snapshot's name go to standard output.
                Console.WriteLine(generatedDatabaseName);
                Console.WriteLine(snapshotName);

            }


        }

    }
}
