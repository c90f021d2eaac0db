/*
 * Migration that recreates an after-update trigger on Banco, which sets AtualizadoEm to the
 * server's current time on each updated row.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230507101941_AdicionarTrigger_Trigger_Update_Banco_Atualizar_AtualizadoEm")]
    public class AdicionarTrigger_Trigger_Update_Banco_Atualizar_AtualizadoEm_20230507101941 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// An existing trigger with this name is dropped so the script can run again, and go
			// puts create trigger in its own batch. Joining on inserted by Id stamps every row
			// that one update statement changes.
			migrationBuilder.Sql(@"
				if exists (select 1 from sys.triggers where object_id = object_id(N'Trigger_Update_Banco_Atualizar_AtualizadoEm'))
				drop trigger Trigger_Update_Banco_Atualizar_AtualizadoEm
				go

				create trigger Trigger_Update_Banco_Atualizar_AtualizadoEm
				on Banco
				after update
				as
				begin
					update Banco
					set AtualizadoEm = GETDATE()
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
