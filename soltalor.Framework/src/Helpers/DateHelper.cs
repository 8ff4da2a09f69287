/*
 * Declares an internal class in the helpers namespace with no members.
 */
namespace soltalor.Framework.Helpers
{
    class DateHelper
    {
    }
}
