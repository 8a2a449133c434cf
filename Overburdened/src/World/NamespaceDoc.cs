/*
 * An empty class declared in the Overburdened.World namespace.
 */
using System.Runtime.CompilerServices;

namespace Overburdened.World
{
	class NamespaceDoc
	{
	}
}
