/*
 * Migration that adds a nullable int column named BloqueadoPorId to Banco and links it by foreign
 * key to Usuario(Oid).
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230513214607_Criar_Coluna_BloqueadoPor_Tabela_Banco")]
    public class Criar_Coluna_BloqueadoPorId_Tabela_Banco_20230513214607 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // There are two separate guards: the column is added if it is missing, then the named
            // foreign key is added if it is missing. A rerun where either step is already done
            // skips only that step. Existing rows start as NULL, so they reference no user.
            migrationBuilder.Sql(@"
                if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'Banco' and COLUMN_NAME = 'BloqueadoPorId')
                alter table Banco
                add BloqueadoPorId int
                if not exists (select 1 from sys.foreign_keys where name = 'FK_Banco_BloqueadoPorId_Usuario')
                alter table Banco
                add constraint FK_Banco_BloqueadoPorId_Usuario foreign key (BloqueadoPorId) references Usuario(Oid)
            ");
        }
    }
}
