/*
 * Parameterless record pairing a settable string token with an integer oid.
 */
namespace BrimeRix.UseCases.Intranet;
public record LoginResponse()
{
    public string token { get; set; }
    public int oid { get; set; }
}
