/*
 * One row holding a bank code string under an integer key.
 */
namespace BrimeRix.Models
{
	public class UltimoCodigoBancoReservado
	{
		public int Id { get; set; }
		public string CodigoBanco { get; set; }
	}
}
