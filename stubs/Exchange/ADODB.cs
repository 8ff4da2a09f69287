// Stand-in for ADODB (Microsoft ActiveX Data Objects) as Exchange's ExOLEDB provider hands it to a store
// event sink: the Record of the item being saved and its Fields, with only the members the store connector
// calls. A record keeps its field values itself.
using System.Collections.Generic;

namespace ADODB
{
    public class Record
    {
        private readonly Fields fields = new Fields();

        public Fields Fields
        {
            get { return fields; }
        }
    }

    public class Fields
    {
        internal readonly Dictionary<string, Field> items = new Dictionary<string, Field>();

        /// <summary>
        /// The field of that name; a name the record does not hold yet gets an empty field.
        /// </summary>
        public Field this[string name]
        {
            get
            {
                Field field;
                if (!items.TryGetValue(name, out field))
                {
                    field = new Field();
                    items[name] = field;
                }
                return field;
            }
        }

        /// <summary>
        /// As in ADO, refreshing the fields of a record has no visible effect.
        /// </summary>
        public void Refresh()
        {
        }
    }

    public class Field
    {
        public object Value { get; set; }
    }
}
