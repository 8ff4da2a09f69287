/*
 * Subclass of QueryItem that adds no members; its constructor only calls the base constructor.
 */
namespace Selsano.IMDB.Parser
{
    public class OrQueryItem : QueryItem
    {
        public OrQueryItem() : base() { }
    }
}
