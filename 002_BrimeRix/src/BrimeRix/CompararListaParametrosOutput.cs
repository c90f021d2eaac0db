/*
 * Holds the result of comparing two parameter lists: matching entries and mismatched pairs.
 */
using System;
using System.Collections.Generic;
using BrimeRix.Models;

namespace BrimeRix
{
    public record CompararListaParametrosOutput
    {
        public List<Parametro> Same { get; set; }
        public List<Tuple<Parametro, Parametro>> NotSame { get; set; }
    }
}
