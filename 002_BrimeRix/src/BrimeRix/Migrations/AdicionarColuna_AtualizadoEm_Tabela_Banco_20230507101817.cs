/*
 * Migration that adds a nullable datetime column named AtualizadoEm to the Banco table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230507101817_AdicionarColuna_AtualizadoEm_Tabela_Banco")]
    public class AdicionarColuna_AtualizadoEm_Tabela_Banco_20230507101817 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// If the column already exists, the check skips the alter, so a rerun does not fail.
			// Existing rows are left NULL.
			migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'Banco' and COLUMN_NAME = 'AtualizadoEm')
				alter table Banco
				add AtualizadoEm datetime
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
