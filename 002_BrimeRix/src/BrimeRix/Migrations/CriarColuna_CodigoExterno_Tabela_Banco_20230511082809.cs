/*
 * Migration that adds a nullable nvarchar(20) column named CodigoExterno to the Banco table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230511082809_CriarColuna_CodigoExterno_Tabela_Banco")]
    public class CriarColuna_CodigoExterno_Tabela_Banco_20230511082809 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// If the column already exists, the check skips the alter. Longer values would need
			// the column widened.
			migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'Banco' and COLUMN_NAME = 'CodigoExterno')
				alter table Banco
				add CodigoExterno nvarchar(20)
			");
		}

        /// <summary>
        /// Down is empty, so reverting keeps the column.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
