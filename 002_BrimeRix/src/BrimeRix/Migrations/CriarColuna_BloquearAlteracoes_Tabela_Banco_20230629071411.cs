/*
 * Migration that adds a nullable int column named BloquearAlteracoes to Banco, defaulting to 0.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230629071411_CriarColuna_BloquearAlteracoes_Tabela_Banco")]
    public class CriarColuna_BloquearAlteracoes_Tabela_Banco_20230629071411 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, the default 0 applies only to new inserts that omit
            // it. Rows already in the table get NULL, not 0.
            migrationBuilder.Sql(@"
                if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'Banco' and COLUMN_NAME = 'BloquearAlteracoes')
				alter table Banco
				add BloquearAlteracoes int null default 0
            ");
        }
    }
}
