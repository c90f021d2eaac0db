/*
 * Migration that adds a nullable int column named CriadoPorId to Banco and ties it to Usuario(Oid)
 * with a foreign key.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230512143338_Criar_Coluna_CriadoPor_Tabela_Banco")]
    public class Criar_Coluna_CriadoPor_Tabela_Banco_20230512143338 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// Each guard covers one step: add the column if it is missing, then add the named
			// foreign key if it is missing. Existing rows stay NULL, which the foreign key allows.
			migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'Banco' and COLUMN_NAME = 'CriadoPorId')
				alter table Banco 
				add CriadoPorId int null
				if not exists (select 1 from sys.foreign_keys where name = 'FK_Banco_CriadoPorId_Usuario')
				alter table Banco add constraint FK_Banco_CriadoPorId_Usuario foreign key (CriadoPorId) references Usuario(Oid)
			");
		}

        /// <summary>
        /// Down is empty, so reverting keeps both the column and the constraint.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
