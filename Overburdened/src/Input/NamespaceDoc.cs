using System.Runtime.CompilerServices;

namespace Overburdened.Input
{
	/// <summary>
	/// Input handling classes.
	/// </summary>
	/// <remarks>
	/// <para><c>Overburdened.Input</c> is a namespace for input-handling classes such as <see cref="Input.ControllerComponent"/>.</para>
	/// </remarks>
	[CompilerGenerated]
	internal class NamespaceDoc { }
}
