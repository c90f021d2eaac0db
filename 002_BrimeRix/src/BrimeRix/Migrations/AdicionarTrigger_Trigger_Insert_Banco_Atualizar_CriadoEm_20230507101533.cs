/*
 * Migration that recreates an after-insert trigger on Banco, which sets CriadoEm to the server's
 * current time for each inserted row.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230507101533_AdicionarTrigger_Trigger_Insert_Banco_Atualizar_CriadoEm")]
    public class AdicionarTrigger_Trigger_Insert_Banco_Atualizar_CriadoEm_20230507101533 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// Dropping the old trigger first lets the script run again. The go line is needed
			// because create trigger must begin a batch. Every row in inserted is matched by Id,
			// so multi-row inserts are all stamped, and any CriadoEm value that was supplied is
			// replaced.
			migrationBuilder.Sql(@"
				if exists (select 1 from sys.triggers where object_id = object_id(N'Trigger_Insert_Banco_Atualizar_CriadoEm'))
				drop trigger Trigger_Insert_Banco_Atualizar_CriadoEm
				go

				create trigger Trigger_Insert_Banco_Atualizar_CriadoEm
				on Banco
				after insert
				as
				begin
					update Banco
					set CriadoEm = GETDATE()
					from Banco
					join inserted on Banco.Id = inserted.Id
				end

			");
		}

        /// <summary>
        /// Down is empty, so reverting leaves the trigger.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
