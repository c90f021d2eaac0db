/*
 * Migration that adds a nullable int column named Excluido to Banco, defaulting to 0.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230513204029_Criar_Coluna_Excluido_Tabela_Banco")]
    public class Criar_Coluna_Excluido_Tabela_Banco_20230513204029 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default fills only new rows that omit the column. Rows already in the table get
            // NULL because the column allows it.
            migrationBuilder.Sql(@"
                if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'Banco' and COLUMN_NAME = 'Excluido')
                alter table Banco 
                add Excluido int null default 0
            ");
        }
    }
}
