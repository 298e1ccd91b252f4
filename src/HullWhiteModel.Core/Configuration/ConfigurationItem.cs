/*
 * Pairs a name and a ConfigurationType with one IConfiguration parameter set, exposing all three
 * as read-write properties with no checks.
 */
using System;
using HullWhiteModel.Configuration;
using HullWhiteModel;

namespace HullWhiteModel.Configuration
{
    public class ConfigurationItem
    {
        IConfiguration configuration;
        ConfigurationType type;
        string name;
        public ConfigurationItem (string name, ConfigurationType type, IConfiguration configuration)
        {
            this.name = name;
            this.type = type;
            this.configuration = configuration;
        }

        /// <summary>
        /// Leaves name and configuration null and type at its default until the properties are set.
        /// </summary>
        public ConfigurationItem() { }

        #region Properties

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public ConfigurationType Type {
            get { return type; }
            set { type = value; }
        }

        public IConfiguration Configuration {
            get { return configuration; }
            set { configuration = value; }
        }

        #endregion
    }
}
