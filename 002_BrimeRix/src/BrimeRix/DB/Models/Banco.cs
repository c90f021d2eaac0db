namespace BrimeRix.DB.Models
{
	/// <summary>
	/// Banco do catalogo; suas versoes sao os ArquivoBanco. Os campos int de flag valem 0 ou 1.
	/// </summary>
	public class Banco
	{
		public int Id { get; set; }
		public string Codigo { get; set; }
		public string Nome { get; set; }
		public string Descricao { get; set; }
		public int? BancoPaiId { get; set; }
		public DateTime? CriadoEm { get; set; }
		public DateTime? AtualizadoEm { get; set; }
		public string CodigoExterno { get; set; }
		public int? CriadoPorId { get; set; }
		public int? Excluido { get; set; }
		public int? BloqueadoPorId { get; set; }
		/// <summary>
		/// Tags separadas por virgula
		/// </summary>
		public string Tags { get; set; }
		public int? BloquearCopia { get; set; }
		public int? BloquearAlteracoes { get; set; }
	}
}
