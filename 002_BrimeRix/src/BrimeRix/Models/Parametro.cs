/*
 * Holds a named parameter with two text values, a date and a number, uppercasing both text values
 * when constructed and offering a value comparison that ignores the name.
 */
using System;

namespace BrimeRix.Models;

public record Parametro(string Nome, string LSVALOR, string SVALOR, DateTime? DTVALOR, double? NVALOR)
{
    public string Nome { get; set; } = Nome;
    /// <summary>
    /// Null or empty input becomes an empty string, but assignments through the setter skip this.
    /// </summary>
    public string LSVALOR { get; set; } = string.IsNullOrEmpty(LSVALOR) ? string.Empty : LSVALOR.ToUpper();
    public string SVALOR { get; set; }= string.IsNullOrEmpty(SVALOR) ? string.Empty : SVALOR.ToUpper();
    public DateTime? DTVALOR { get; set; } = DTVALOR;
    public double? NVALOR { get; set; } = NVALOR;

    public override string ToString() => $@"
                Nome: {Nome},
                LSVALOR: {LSVALOR},
                SVALOR: {SVALOR},
                DTVALOR: {DTVALOR},
                NVALOR: {NVALOR}
            ".AutoTrim();
    
    public bool Igual(object other) =>
        other != null
        && other is Parametro 
        && (new Func<bool>(() =>
            {
            var parametro = ((Parametro)other);

            // Normalization is repeated because setters may store null or lowercase text, so null
            // and empty compare equal.
            Func<string, string> fixStringValue = value => string.IsNullOrEmpty(value) ? string.Empty : value.ToUpper();
            
            return fixStringValue(SVALOR) == fixStringValue(parametro.SVALOR) && fixStringValue(LSVALOR) == fixStringValue(parametro.LSVALOR) && DTVALOR == parametro.DTVALOR && NVALOR == parametro.NVALOR;
        }))();
}
