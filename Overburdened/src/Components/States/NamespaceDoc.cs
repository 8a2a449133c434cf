/*
 * Declares only an empty internal class in the States namespace.
 */
namespace Overburdened.Components.States
{
	class NamespaceDoc
	{
	}
}
