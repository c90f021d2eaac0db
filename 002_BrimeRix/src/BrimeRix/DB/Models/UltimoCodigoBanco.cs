namespace BrimeRix.DB.Models
{
	/// <summary>
	/// Ultimo codigo de banco entregue; o proximo codigo parte dele.
	/// </summary>
	public class UltimoCodigoBanco
	{
		public int Id { get; set; }
		public string CodigoBanco { get; set; }
	}
}
