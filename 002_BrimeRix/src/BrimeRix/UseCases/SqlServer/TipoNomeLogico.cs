/*
 * Distinguishes two kinds of logical name, DATA and LOG.
 */
namespace BrimeRix.UseCases.SqlServer
{
    public enum TipoNomeLogico
    {
        DATA,
        LOG
    }
}
