/*
 * Declares a class that has no members.
 */
namespace BrimeRix.DB;

public class ObterDadosConexaoBancoBrimeRix
{
}
