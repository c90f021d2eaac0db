namespace BrimeRix.DB.Models
{
	/// <summary>
	/// Uma versao salva de um banco: NomeArquivo e a chave do zip no S3, Ordem conta as versoes a partir de 1.
	/// </summary>
	public class ArquivoBanco
	{
		public int Id { get; set; }
		public int BancoId { get; set; }
		public string NomeArquivo { get; set; }
		public DateTime? CriadoEm { get; set; }
		public DateTime? AtualizadoEm { get; set; }
		public string DescricaoAlteracao { get; set; }
		public int? CriadoPorId { get; set; }
		public int Ordem { get; set; }
		public int? Excluido { get; set; }
		public int? VersaoBackupSqlServer { get; set; }
	}
}
