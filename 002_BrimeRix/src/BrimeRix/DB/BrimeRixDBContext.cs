/*
 * Entity Framework Core context for the BrimeRix database, mapping five entity types through
 * separate configuration classes and keeping the connection string it was built with. A
 * model-finalizing convention declares a trigger named after each mapped table that has no
 * declared trigger. Declaring a trigger tells the SQL Server provider not to use OUTPUT clauses
 * when saving, which such tables may reject.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using BrimeRix.ModelsConfiguration;

namespace BrimeRix.DB;

public class BrimeRixDBContext : DbContext
{
    /// <summary>
    /// Only stores the string and returns this, so it can be chained right after construction, as
    /// ObterDBContext does.
    /// </summary>
    public BrimeRixDBContext SetarStringConexao(string stringConexao)
    {
        StringConexao = stringConexao;

        return this;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        new BancoConfiguration().Configure(modelBuilder.Entity<Models.Banco>());
        new ArquivoBancoConfiguration().Configure(
            modelBuilder.Entity<Models.ArquivoBanco>()
        );
        new UltimoCodigoBancoConfiguration().Configure(modelBuilder.Entity<Models.UltimoCodigoBanco>());
        new UsuarioConfiguration().Configure(modelBuilder.Entity<Models.Usuario>());
        new LogDataConfiguration().Configure(modelBuilder.Entity<Models.LogData>());
    }

    public string StringConexao { get; set; }

    public BrimeRixDBContext() { }

    public BrimeRixDBContext(DbContextOptions options) : base(options)
    {
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Registered as a factory so EF creates the convention while it builds the model.
        configurationBuilder.Conventions.Add(_ => new BlankTriggerAddingConvention());
    }

    public DbSet<Models.Banco> Bancos { get; set; }

    public DbSet<Models.ArquivoBanco> ArquivosBancos { get; set; }
    public DbSet<Models.UltimoCodigoBanco> UltimosCodigosBanco { get; set; }

    public DbSet<Models.Usuario> Usuarios { get; set; }
    public DbSet<Models.LogData> LogDatas { get; set; }

    /// <summary>
    /// Runs once the model is complete, so it sees every entity type and table mapping produced by
    /// the configuration classes above.
    /// </summary>
    public class BlankTriggerAddingConvention : IModelFinalizingConvention
    {
        public virtual void ProcessModelFinalizing(
            IConventionModelBuilder modelBuilder,
            IConventionContext<IConventionModelBuilder> context)
        {
            foreach (var entityType in modelBuilder.Metadata.GetEntityTypes())
            {
                var table = StoreObjectIdentifier.Create(entityType, StoreObjectType.Table);
                // All is true when no declared trigger names this table, including when there are
                // none, so a table named X gets the placeholder "X_Trigger" unless a trigger is
                // already configured for it.
                if (table != null
                    && entityType.GetDeclaredTriggers().All(t => t.GetDatabaseName(table.Value) == null))
                {
                    entityType.Builder.HasTrigger(table.Value.Name + "_Trigger");
                }

                // An entity split across several tables has one mapping fragment per extra table,
                // and each of those tables gets its own placeholder the same way.
                foreach (var fragment in entityType.GetMappingFragments(StoreObjectType.Table))
                {
                    if (entityType.GetDeclaredTriggers().All(t => t.GetDatabaseName(fragment.StoreObject) == null))
                    {
                        entityType.Builder.HasTrigger(fragment.StoreObject.Name + "_Trigger");
                    }
                }
            }
        }
    }
}
