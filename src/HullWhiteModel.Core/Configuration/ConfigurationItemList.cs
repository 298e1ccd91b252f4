/*
 * Wraps the configuration items in one list object, empty at first, which the XML serializer reads
 * and writes as the document root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace HullWhiteModel.Configuration
{
    public class ConfigurationItemList
    {
        public ConfigurationItemList()
        {
            Items = new List<ConfigurationItem>();
        }
        
        public List<ConfigurationItem> Items
        {
            get;
            set;
        }
    }
}
