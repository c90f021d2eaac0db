/*
 * Migration that adds a nullable datetime column named AtualizadoEm to the ArquivoBanco table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230507102229_AdicionarColuna_AtualizadoEm_Tabela_ArquivoBanco")]
    public class AdicionarColuna_AtualizadoEm_Tabela_ArquivoBanco_20230507102229 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// The INFORMATION_SCHEMA check turns the script into a no-op when the column already
			// exists. Rows already in the table get NULL.
			migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'ArquivoBanco' and COLUMN_NAME = 'AtualizadoEm')
				alter table ArquivoBanco
				add AtualizadoEm datetime
			");
		}

        /// <summary>
        /// Down is empty, so reverting this migration leaves the column in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
