using SolvaRel.Graphics;
using SolvaRel.Physics;
using System.Runtime.CompilerServices;

namespace SolvaRel.World {
    /// <summary>
	/// Contains tools needed for finite tile grids.
	/// </summary>
	internal class NamespaceDoc {
	}
}
