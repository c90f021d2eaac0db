/*
 * Maps UltimoCodigoBanco to its table keyed on Id; ObterProximoCodigoBanco reads and updates the
 * row with the lowest Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BrimeRix.DB.Models;

namespace BrimeRix.ModelsConfiguration
{
	public class UltimoCodigoBancoConfiguration : IEntityTypeConfiguration<UltimoCodigoBanco>
	{
		public void Configure(EntityTypeBuilder<UltimoCodigoBanco> builder)
		{
			builder.ToTable("UltimoCodigoBanco")
				.HasKey(x => x.Id);
		}
	}
}
