/*
 * Migration that creates the UltimoCodigoBanco table, which has an identity key Id and a required
 * CodigoBanco of up to ten characters.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
    [Migration("20240402105500_CriarTabela_UltimoCodigoBanco")]
    public class CriarTabela_UltimoCodigoBanco_20240402105500 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table is created only if no table with this name exists. Id starts at 1 and goes
            // up by 1 with each insert, and is the primary key.
            migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'UltimoCodigoBanco')
				CREATE TABLE UltimoCodigoBanco (
					Id INT IDENTITY(1,1) NOT NULL,
					CodigoBanco varchar(10) NOT NULL,
					CONSTRAINT UltimoCodigoBanco_PK PRIMARY KEY (Id)
				);
			");
        }

        /// <summary>
        /// Down is empty, so reverting keeps the table.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
