/*
 * Extends the generator contract with a replaceable default generator and a string-keyed
 * dictionary of generators.
 */
using System.Collections.Generic;

namespace SolvaRel.Utility.Maths
{
    public interface IRandomNumberService : IRandomNumberGenerator
    {
        IRandomNumberGenerator Default { get; set; }
        IDictionary<string, IRandomNumberGenerator> Generators { get; }
    }
}
