/*
 * Maps Usuario to its table keyed on Oid and tells EF never to generate that key, so every insert
 * must carry the Oid itself.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BrimeRix.DB.Models;

namespace BrimeRix.ModelsConfiguration
{
	public class UsuarioConfiguration : IEntityTypeConfiguration<Usuario>
	{
		public void Configure(EntityTypeBuilder<Usuario> builder)
		{
			// O Oid vem da intranet
			builder.ToTable("Usuario")
				.HasKey(x => x.Oid);
			builder.Property(x => x.Oid).ValueGeneratedNever();
		}
	}
}
