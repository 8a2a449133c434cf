namespace SolvaRel.Utility.Reflection
{
    /// <summary>
    /// This namespace contains types and small operations that are required by MAGIC.Framework Utility commands
    /// to MAGIC.Framework Main assembly. Importing this can enhance the engine experience, since the original monolith
    /// MAGIC.Framework structure has an inherently interwound engine source code where all classes use the same
    /// namespace. This can make it overwhelming at times, where Utility classes gets used within Reflection ones,
    /// and Reflection ones become a dependancy to the Assets.
    /// 
    /// To make engine components remain more atomic, the Utility namespace just provide tiny code pieces that are
    /// not above business specific to the engine, while this namespace provides one level higher level tools such as
    /// parsing or reflection helpers. Those are higher level compared to File operations, or conditional String.ToLower
    /// calls.
    /// </summary>
    internal class NamespaceDoc { }
}
