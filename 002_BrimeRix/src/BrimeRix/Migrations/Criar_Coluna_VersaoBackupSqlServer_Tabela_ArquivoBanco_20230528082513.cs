/*
 * Migration that adds a nullable int column named VersaoBackupSqlServer to ArquivoBanco.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230528082513_Criar_Coluna_VersaoBackupSqlServer_Tabela_ArquivoBanco")]
    public class Criar_Coluna_VersaoBackupSqlServer_Tabela_ArquivoBanco_20230528082513 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is added only if it is missing, so a rerun is a no-op. It has no default,
            // so every row already in the table starts as NULL.
            migrationBuilder.Sql(@"
                if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'ArquivoBanco' and COLUMN_NAME = 'VersaoBackupSqlServer')
                alter table ArquivoBanco
                add VersaoBackupSqlServer int
            ");
        }
    }
}
