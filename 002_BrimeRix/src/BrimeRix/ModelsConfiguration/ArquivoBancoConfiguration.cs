/*
 * Maps the ArquivoBanco entity to the ArquivoBanco table, keyed on Id; other columns follow the
 * property names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BrimeRix.DB.Models;

namespace BrimeRix.ModelsConfiguration
{
	public class ArquivoBancoConfiguration : IEntityTypeConfiguration<ArquivoBanco>
	{
		public void Configure(EntityTypeBuilder<ArquivoBanco> builder)
		{
			builder.ToTable("ArquivoBanco")
				.HasKey(x => x.Id);
		}
	}
}
