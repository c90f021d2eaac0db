using BrimeRix.DB;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// CriadoPorId e BloqueadoPorId referenciam Usuario(Oid): o usuario da intranet entra no catalogo
    /// na primeira vez que um caso de uso grava o seu Oid.
    /// </summary>
    internal static class GarantirUsuario
    {
        public static void _(BrimeRixDBContext dbContext, int oidUsuario)
        {
            if (!dbContext.Usuarios.Any(u => u.Oid == oidUsuario))
            {
                dbContext.Usuarios.Add(new DB.Models.Usuario { Oid = oidUsuario });
                dbContext.SaveChanges();
            }
        }
    }
}
