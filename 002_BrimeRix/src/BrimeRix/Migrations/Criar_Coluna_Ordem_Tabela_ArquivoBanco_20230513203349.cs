using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230513203349_Criar_Coluna_Ordem_Tabela_ArquivoBanco")]
    public class Criar_Coluna_Ordem_Tabela_ArquivoBanco_20230513203349 : Migration
    {
        /// <summary>
        /// The check skips the change when Ordem exists. The column is declared NOT NULL with a
        /// default of 0, which rows already in the table receive.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
                if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'ArquivoBanco' and COLUMN_NAME = 'Ordem')
                alter table ArquivoBanco 
                add Ordem int not null default 0
            ");
        }
    }
}
