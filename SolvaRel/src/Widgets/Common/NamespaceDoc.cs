namespace SolvaRel.Widgets.Common
{
	/// <summary>
	/// The SolvaRel.Widgets.Common namespace contains commonly used widgets for user interfaces.
	/// </summary>
	class NamespaceDoc
	{
	}
}
