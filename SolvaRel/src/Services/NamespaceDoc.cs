/*
 * Services namespace that holds only a documentation placeholder class.
 */
namespace SolvaRel.Services
{
    class NamespaceDoc { }
}
