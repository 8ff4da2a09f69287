/*
 * QueryItem subtype whose constructor leaves the dynamic fields and e-mail unset; the dynamicField
 * setter can supply fields later.
 */
namespace Selsano.IMDB.Parser
{
	public class SingleValueQueryItem : QueryItem
	{
		protected string fieldName;

		public SingleValueQueryItem()
			: base()
		{

		}

	}
}
