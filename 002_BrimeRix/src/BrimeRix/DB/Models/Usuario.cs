namespace BrimeRix.DB.Models
{
	/// <summary>
	/// Usuario da intranet; o Oid e o da intranet, nao e gerado pelo banco.
	/// </summary>
	public class Usuario
	{
		public int Oid { get; set; }
		public string Nome { get; set; }
	}
}
