using Microsoft.EntityFrameworkCore.Design;

namespace BrimeRix.DB;

/// <summary>
/// Used by the ef tool (dotnet ef database update): the catalog from the BRIMERIX_DB_* variables.
/// </summary>
public class FabricaDBContextEmTempoDeProjeto : IDesignTimeDbContextFactory<BrimeRixDBContext>
{
    public BrimeRixDBContext CreateDbContext(string[] args) => new ObterDBContext()._();
}
