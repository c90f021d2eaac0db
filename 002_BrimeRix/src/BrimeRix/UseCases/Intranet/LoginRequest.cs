/*
 * Parameterless record holding the settable string properties usuario and senha.
 */
namespace BrimeRix.UseCases.Intranet;
public record LoginRequest()
{
    public string usuario { get; set; }
    public string senha { get; set; }
}
