/*
 * Migration that adds a nullable int column named BloquearCopia to Banco, defaulting to 0.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230629071352_CriarColuna_BloquearCopia_Tabela_Banco")]
    public class CriarColuna_BloquearCopia_Tabela_Banco_20230629071352 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows inserted later without a value get 0. Because the column allows NULL, rows
            // already in the table are left NULL.
            migrationBuilder.Sql(@"
                if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'Banco' and COLUMN_NAME = 'BloquearCopia')
				alter table Banco
				add BloquearCopia int null default 0
            ");
        }
    }
}
