namespace Selsano.IMDB.Parser
{
    /// <summary>
    /// Summary description for SingleCollectionValueItem.
    /// </summary>
    public class SingleCollectionValueItem : SingleValueQueryItem
    {
        /// <summary>
        /// Declared but never assigned in the code here.
        /// </summary>
        private int index;

        public SingleCollectionValueItem()
            : base()
        {

        }

    }
}
