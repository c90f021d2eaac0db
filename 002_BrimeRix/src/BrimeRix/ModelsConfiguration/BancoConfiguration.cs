/*
 * Maps the Banco entity to the Banco table, keyed on Id; other columns follow the property names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BrimeRix.DB.Models;

namespace BrimeRix.ModelsConfiguration
{
	public class BancoConfiguration : IEntityTypeConfiguration<Banco>
	{
		public void Configure(EntityTypeBuilder<Banco> builder)
		{
			builder.ToTable("Banco")
				.HasKey(x => x.Id);
		}
	}
}
