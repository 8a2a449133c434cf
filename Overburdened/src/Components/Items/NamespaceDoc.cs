namespace Overburdened.Components.Items
{
	/// <summary>
	/// The namespace <see cref="Overburdened.Components.Items"/> contains code concerning item and skill behaviour.
	/// </summary>
	internal class NamespaceDoc
	{
	}
}
