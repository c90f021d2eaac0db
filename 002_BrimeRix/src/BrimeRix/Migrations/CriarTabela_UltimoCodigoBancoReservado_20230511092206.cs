/*
 * Creates the UltimoCodigoBancoReservado table with raw SQL as an Entity Framework Core migration
 * tied to BrimeRixDBContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using BrimeRix.DB;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230511092206_CriarTabela_UltimoCodigoBancoReservado")]
	public class CriarTabela_UltimoCodigoBancoReservado_20230511092206 : Migration
	{
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// The check looks the table up by name in INFORMATION_SCHEMA.TABLES across all
			// schemas, so CREATE is skipped when a table with that name already exists anywhere;
			// the database assigns Id starting at 1 and rising by 1.
			migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'UltimoCodigoBancoReservado')
				CREATE TABLE UltimoCodigoBancoReservado (
					Id INT IDENTITY(1,1) NOT NULL,
					CodigoBanco varchar(10) NOT NULL,
					CONSTRAINT UltimoCodigoBancoReservado_PK PRIMARY KEY (Id)
				);
			");
		}

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
