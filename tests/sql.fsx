// Runs SQL on the SQL Server stand-in and prints the rows it returns, to make and read data when
// trying the jobs by hand:  dotnet fsi tests/sql.fsx <database> "<sql>"
#r "nuget: System.Data.SqlClient, 4.9.1"
open System.Data.SqlClient

let args = fsi.CommandLineArgs
let conexao = new SqlConnection($"data source = 127.0.0.1; Initial Catalog = {args.[1]}; User ID = sa; Password = BrimeRix#1")
conexao.Open()
let leitor = (new SqlCommand(args.[2], conexao)).ExecuteReader()
let mutable haMais = true
while haMais do
    while leitor.Read() do
        printfn "%s" (String.concat "\t" [ for i in 0 .. leitor.FieldCount - 1 -> string (leitor.GetValue i) ])
    haMais <- leitor.NextResult()
