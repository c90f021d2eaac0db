/*
 * Maps the entity onto the UltimoCodigoBancoReservado table keyed by Id; the varchar(10) limit on
 * CodigoBanco is set only in the migration's SQL, not here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BrimeRix.Models;

namespace BrimeRix.ModelsConfiguration
{
	public class UltimoCodigoBancoReservadoConfiguration : IEntityTypeConfiguration<UltimoCodigoBancoReservado>
	{
		public void Configure(EntityTypeBuilder<UltimoCodigoBancoReservado> builder)
		{
			builder.ToTable("UltimoCodigoBancoReservado")
				.HasKey(x => x.Id);
		}
	}
}
