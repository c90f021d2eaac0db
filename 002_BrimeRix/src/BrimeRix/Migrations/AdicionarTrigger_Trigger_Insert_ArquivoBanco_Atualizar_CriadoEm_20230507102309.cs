/*
 * Migration that recreates an after-insert trigger on ArquivoBanco, which stamps CriadoEm with the
 * server's current time on every inserted row.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230507102309_AdicionarTrigger_Trigger_Insert_ArquivoBanco_Atualizar_CriadoEm")]
    public class AdicionarTrigger_Trigger_Insert_ArquivoBanco_Atualizar_CriadoEm_20230507102309 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// Any existing trigger with this name is dropped first, so the script can run again.
			// The go line ends that batch because create trigger must start its own batch. Joining
			// on inserted stamps every row of a multi-row insert and overwrites any CriadoEm value
			// the insert supplied.
			migrationBuilder.Sql(@"
				if exists (select 1 from sys.triggers where object_id = object_id(N'Trigger_Insert_ArquivoBanco_Atualizar_CriadoEm'))
				drop trigger Trigger_Insert_ArquivoBanco_Atualizar_CriadoEm
				go

				create trigger Trigger_Insert_ArquivoBanco_Atualizar_CriadoEm
				on ArquivoBanco
				after insert
				as
				begin
					update ArquivoBanco
					set CriadoEm = GETDATE()
					from ArquivoBanco
					join inserted on ArquivoBanco.Id = inserted.Id
				end
			");
		}

        /// <summary>
        /// Down is empty, so reverting leaves the trigger in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
