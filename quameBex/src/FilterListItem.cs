using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Resources;
using Selsano.IMDB.Client;

/// <summary>
/// Business object for representing a campaign filter option.
/// </summary>
[Serializable]
public class FilterListItem
{
    /// <summary>
    /// The display text of the item.
    /// </summary>
    private string name;

    /// <summary>
    /// The type of the filter item.
    /// </summary>
    private FilterItemTypes type;

    /// <summary>
    /// Gets or sets the display text of the item.
    /// </summary>
    public string Name
    {
        get { return this.name; }
        set { this.name = value; }
    }

    /// <summary>
    /// Gets or sets the type of the filter item.
    /// </summary>
    public FilterItemTypes Type
    {
        get { return this.type; }
        set { this.type = value; }
    }

    /// <summary>
    /// Returns the display text of the item.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        string typeStr = "?";

        switch (this.type)
        {
            case FilterItemTypes.DirectoryUser:
                typeStr = Resources.MultiLang.FilterItemTypeUser;
                break;
            case FilterItemTypes.DirectoryGroup:
                typeStr = Resources.MultiLang.FilterItemTypeGroup;
                break;
            case FilterItemTypes.DirectoryOrganizationUnit:
                typeStr = Resources.MultiLang.FilterItemTypeOU;
                break;
        }

        return string.Format("{0} ({1})", this.name, typeStr);
    }

    /// <summary>
    /// Return a serialized string of the object.
    /// </summary>
    /// <returns></returns>
    public string ToValue()
    {
        StringWriter sourceSW = new StringWriter();
        XmlTextWriter xtw = new XmlTextWriter(sourceSW);
        xtw.WriteStartDocument();
        xtw.WriteStartElement(@"FilterItem");

        xtw.WriteAttributeString(@"name", this.name);
        xtw.WriteAttributeString(@"type", this.type.ToString());

        xtw.WriteEndElement();
        xtw.WriteEndDocument();
        xtw.Flush();

        string resOut = sourceSW.ToString();
        byte[] resOutBytes = Encoding.UTF8.GetBytes(resOut);
        xtw.Close();

        return Convert.ToBase64String(resOutBytes);
    }

    /// <summary>
    /// Creates an instance of the class <see cref="FilterListItem"/> from a serialized string.
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public static FilterListItem FromValue(string val)
    {
        // Decode value from base64 with UTF8 encoding
        byte[] ba = Convert.FromBase64String(val);
        string xml = Encoding.UTF8.GetString(ba);

        StringReader sr = new StringReader(xml);
        XmlTextReader xr = new XmlTextReader(sr);
        xr.DtdProcessing = DtdProcessing.Prohibit;
        xr.XmlResolver = null;
        xr.MoveToContent();

        FilterListItem filterItem = new FilterListItem();
        xr.MoveToAttribute(@"name");
        xr.ReadAttributeValue();
        filterItem.Name = xr.Value;

        xr.MoveToAttribute(@"type");
        xr.ReadAttributeValue();
        filterItem.Type = (FilterItemTypes)Enum.Parse(typeof(FilterItemTypes), xr.Value);

        return filterItem;
    }
}
