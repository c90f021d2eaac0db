/*
 * A row of the LogData table: its time, the user id and the message text.
 */
namespace BrimeRix.DB.Models
{
	public class LogData
	{
		public int Id { get; set; }
		public DateTime? CriadoEm { get; set; }
		public int? UsuarioId { get; set; }
		public string Mensagem { get; set; }
	}
}
