/*
 * Migration that recreates an after-update trigger on ArquivoBanco, which sets AtualizadoEm to the
 * server's current time on every updated row.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230507102322_AdicionarTrigger_Trigger_Update_ArquivoBanco_Atualizar_AtualizadoEm")]
    public class AdicionarTrigger_Trigger_Update_ArquivoBanco_Atualizar_AtualizadoEm_20230507102322 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// The drop-then-create pattern lets the script run again, and go separates the batches
			// because create trigger must come first in its batch. In an after-update trigger,
			// inserted holds the new versions of the updated rows, so joining by Id stamps each
			// updated row, even if the update touched several at once.
			migrationBuilder.Sql(@"
				if exists (select 1 from sys.triggers where object_id = object_id(N'Trigger_Update_ArquivoBanco_Atualizar_AtualizadoEm'))
				drop trigger Trigger_Update_ArquivoBanco_Atualizar_AtualizadoEm
				go

				create trigger Trigger_Update_ArquivoBanco_Atualizar_AtualizadoEm
				on ArquivoBanco
				after update
				as
				begin
					update ArquivoBanco
					set AtualizadoEm = GETDATE()
					from ArquivoBanco
					join inserted on ArquivoBanco.Id = inserted.Id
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
