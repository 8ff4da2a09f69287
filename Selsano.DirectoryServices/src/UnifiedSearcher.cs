/*
 * Declares a public class with no fields, state or methods.
 */
namespace Selsano.DirectoryServices
{
    public class UnifiedSearcher
    {
    }
}
