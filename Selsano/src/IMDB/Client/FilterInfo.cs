/*
 * Defines a campaign filter as a type, a default action and a list of items, each item holding a
 * typed string value. The constructors set IDs to -1 and choose default types, and the properties
 * pass values straight through.
 */
using System;
using System.Collections.Generic;

namespace Selsano.IMDB.Client
{
    using Signatures;
    [Serializable]
    public class FilterItem
    {
        private int id;
        private FilterItemTypes type;
        private string sValue;

        /// <summary>
        /// Returns the raw value, so lists and string formatting show an item by its value alone;
        /// if the value was set to null, this returns null.
        /// </summary>
        public override string ToString()
        {
            return this.sValue;
        }

        public FilterItem()
        {
            this.id = -1;
            this.type = FilterItemTypes.DirectoryUser;
            this.sValue = "";
        }

        public string Value {
            get { return this.sValue; }
            set { this.sValue = value; }
        }

        public FilterItemTypes Type {
            get { return this.type; }
            set { this.type = value; }
        }

        public int ID {
            get { return this.id; }
            set { this.id = value; }
        }
    }

    [Serializable]
    public class FilterInfo
    {
        private int id;
        private int campaignId;
        private FilterTypes type;
        private DefaultActions defaultAction;
        private List<FilterItem> items;
        
        /// <summary>
        /// DefaultAction is not set here, so it takes the zero value of DefaultActions; no code
        /// here keeps CampaignID in step with the campaign whose Filters list holds this filter.
        /// </summary>
        public FilterInfo()
        {
            this.id = -1;
            this.campaignId = -1;
            this.type = FilterTypes.FromFilter;
            this.items = new List<FilterItem>();
        }

        public List<FilterItem> Items
        {
            get { return this.items; }
            set { this.items = value; }
        }

        public DefaultActions DefaultAction
        {
            get { return this.defaultAction; }
            set { this.defaultAction = value; }
        }

        public FilterTypes Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public int CampaignID
        {
            get { return this.campaignId; }
            set { this.campaignId = value; }
        }

        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }
    }
}
