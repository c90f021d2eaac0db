/*
 * Migration that adds a nullable int column named Excluido to ArquivoBanco, defaulting to 0.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230513203909_Criar_Coluna_Excluido_Tabela_ArquivoBanco")]
    public class Criar_Coluna_Excluido_Tabela_ArquivoBanco_20230513203909 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // New inserts that omit Excluido get 0. Because the column is nullable, rows already
            // in the table are left NULL.
            migrationBuilder.Sql(@"
                if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'ArquivoBanco' and COLUMN_NAME = 'Excluido')
                alter table ArquivoBanco 
                add Excluido int null default 0
            ");
        }
    }
}
