/*
 * Maps the LogData entity to the LogData table, keyed on Id; other columns follow the property
 * names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BrimeRix.DB.Models;

namespace BrimeRix.ModelsConfiguration
{
	public class LogDataConfiguration : IEntityTypeConfiguration<LogData>
	{
		public void Configure(EntityTypeBuilder<LogData> builder)
		{
			builder.ToTable("LogData")
				.HasKey(x => x.Id);
		}
	}
}
