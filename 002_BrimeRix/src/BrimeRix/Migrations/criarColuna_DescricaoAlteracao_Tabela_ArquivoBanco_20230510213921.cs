/*
 * Migration that adds a nullable nvarchar(max) column named DescricaoAlteracao to the ArquivoBanco
 * table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230510213921_criarColuna_DescricaoAlteracao_Tabela_ArquivoBanco")]
    public class criarColuna_DescricaoAlteracao_Tabela_ArquivoBanco_20230510213921 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// The INFORMATION_SCHEMA check skips the alter when the column exists. Existing rows
			// get NULL.
			migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'ArquivoBanco' and COLUMN_NAME = 'DescricaoAlteracao')
				alter table ArquivoBanco 
				add DescricaoAlteracao nvarchar(max)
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
