/*
 * Declares an empty public class NamespaceDoc in RenneBex.Com, with no members.
 */
namespace RenneBex.Com
{
    public class NamespaceDoc
    {
    }
}
