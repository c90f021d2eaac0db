/*
 * Migration that adds a nullable int column named CriadoPorId to ArquivoBanco, with a foreign key
 * to Usuario(Oid).
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230512142937_Coluna_CriadoPor_Tabela_ArquivoBanco")]
    public class Criar_Coluna_CriadoPor_Tabela_ArquivoBanco_20230512142937 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// The column and the constraint are each checked on their own, so the script can run
			// again safely. While the column is NULL, the foreign key is not checked.
			migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'ArquivoBanco' and COLUMN_NAME = 'CriadoPorId')
				alter table ArquivoBanco 
				add CriadoPorId int null
				if not exists (select 1 from sys.foreign_keys where name = 'FK_ArquivoBanco_CriadoPorId_Usuario')
				alter table ArquivoBanco add constraint FK_ArquivoBanco_CriadoPorId_Usuario foreign key (CriadoPorId) references Usuario(Oid)
			");
		}
    }
}
