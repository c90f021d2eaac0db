/*
 * Migration that adds a nullable nvarchar(max) column named Tags to the Banco table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230527200728_Criar_Coluna_Tags_Tabela_Banco")]
    public class Criar_Coluna_Tags_Tabela_Banco_20230527200728 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // If the column already exists, the check skips the alter. Rows already in the table
            // get NULL.
            migrationBuilder.Sql(@"
                if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'Banco' and COLUMN_NAME = 'Tags')
                alter table Banco
                add Tags nvarchar(max)
            ");
        }
    }
}
