namespace Overburdened.Components
{
    /// <summary>
    /// The overburdened components represent the ECS-architecture.
    /// </summary>
    internal class NamespaceDoc
    { }
}
