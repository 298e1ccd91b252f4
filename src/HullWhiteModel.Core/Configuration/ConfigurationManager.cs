/*
 * Holds the configuration items read from configuration.xml in the working directory, a view of
 * them filtered by one ConfigurationType, and a cursor into that view. GetInstance creates one
 * shared instance on first use. Its constructor loads the file and builds the view, and
 * ReloadConfiguration replaces that instance with a freshly loaded one. Changing the filter
 * rebuilds the view and puts the cursor on the first item. The move methods walk the cursor, while
 * Add and RemoveCurrentItem change both the full list and the view. Save writes the full list,
 * including items the filter hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace HullWhiteModel.Configuration
{
    public class ConfigurationManager
    {
        private const string filename = "configuration.xml";
        /// <summary>
        /// Both derived kinds must be listed so they serialize through the base-typed list. The
        /// serializer is made once, as this constructor builds a new assembly on every call.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationItemList), new[] { typeof(NelsonSiegelConfiguration), typeof(SvenssonConfiguration) });
        private static ConfigurationManager instance;

        /// <summary>
        /// Cursor into currentConfigurations. It may equal the view's Count, a past-the-end
        /// position that the move methods use to wrap around.
        /// </summary>
        private int index = 0;
        private bool allConfigurationTypes = true;
        private ConfigurationType configurationType;

        public ConfigurationType ConfigurationType
        {
            get { return configurationType; }
            set
            {
                // Setting a type, even the one already set, turns filtering on and rebuilds the
                // view, so the cursor goes back to 0.
                configurationType = value;
                allConfigurationTypes = false;
                UpdateConfigurationType();
            }
        }

        public bool AllConfigurationTypes
        {
            get { return allConfigurationTypes; }
        }

        public void AllowAllConfigurationTypes()
        {
            allConfigurationTypes = true;
            UpdateConfigurationType();
        }
        
        /// <summary>
        /// Created on the first call. Later calls return the same object until ReloadConfiguration
        /// replaces it.
        /// </summary>
        public static ConfigurationManager GetInstance()
        {
            if (instance == null)
            {
                instance = new ConfigurationManager();
            }
            return instance;
        }

        private ConfigurationItemList configurations = new ConfigurationItemList();
        private List<ConfigurationItem> currentConfigurations = new List<ConfigurationItem>();

        private ConfigurationManager()
        {
            Load();
            UpdateConfigurationType();
        }

        public static void ReloadConfiguration()
        {
            // References obtained earlier from GetInstance keep their old data and cursor; only
            // later GetInstance calls see the reloaded object.
            instance = new ConfigurationManager();
        }

        /// <summary>
        /// Rebuilds the view and resets the index to 0. AsOrdered keeps the file order.
        /// </summary>
        private void UpdateConfigurationType()
        {
            currentConfigurations.Clear();
            if (allConfigurationTypes)
            {
                currentConfigurations.AddRange(configurations.Items);
            }
            else
            {
                var filtered = from config in configurations.Items.AsParallel().AsOrdered()
                                where config.Type == configurationType
                                select config;

                currentConfigurations.AddRange(filtered);
            }
            index = 0;
        }

        private void Load()
        {
            // Clearing first means a missing file leaves an empty list rather than keeping stale
            // items.
            configurations.Items.Clear();
            if (File.Exists(filename))
            {
                var fileInfo = new FileInfo(filename);
                // The read-only flag is cleared before the file is opened and set again once
                // reading is done.
                if (fileInfo.IsReadOnly)
                {
                    fileInfo.IsReadOnly = false;
                }
                using (var fs = new FileStream(filename, FileMode.Open))
                {
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (var reader = XmlReader.Create(fs, settings))
                    {
                        ConfigurationItemList list = (ConfigurationItemList)serializer.Deserialize(reader);
                        // The loaded items are copied into the existing list object instead of
                        // replacing it.
                        configurations.Items.AddRange(list.Items);
                    }
                }
                if (!fileInfo.IsReadOnly)
                {
                    fileInfo.IsReadOnly = true;
                }
            }
        }

        public void Save()
        {
            if (File.Exists(filename))
            {
                var fileInfo = new FileInfo(filename);
                if (fileInfo.IsReadOnly)
                {
                    fileInfo.IsReadOnly = false;
                }
            }

            // FileMode.Create truncates an existing file, so the full list replaces its whole
            // contents.
            using (var fs = new FileStream(filename, FileMode.Create))
            {
                serializer.Serialize(fs, configurations);
            }
            {
                var fileInfo = new FileInfo(filename);
                if (!fileInfo.IsReadOnly)
                {
                    fileInfo.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Returns null when the view is empty or the cursor sits past its end.
        /// </summary>
        public ConfigurationItem CurrentItem
        {
            get
            {
                if (index >= 0 && index < currentConfigurations.Count)
                {
                    return currentConfigurations[index];
                }
                return null;
            }
        }

        public int Index
        {
            get { return index; }
        }

        public int ItemsCount
        {
            get { return currentConfigurations.Count; }
        }


        public bool MoveToPreviousItem(out ConfigurationItem item)
        {
            if (currentConfigurations.Count == 0)
            {
                index = 0;
                item = null;
                return false;
            }
            
            // From index 0 it returns false and parks the cursor past the end, so the next call
            // returns the last item. With 3 items, index 0 goes to 3 (false), then to 2 (item 2).
            if (index == 0)
            {
                item = null;
                index = currentConfigurations.Count;
                return false;
            }

            item = currentConfigurations[--index];
            return true;
        }


        public bool MoveToNextItem(out ConfigurationItem item)
        {
            if (currentConfigurations.Count == 0)
            {
                index = 0;
                item = null;
                return false;
            }

            // The cursor starts on item 0, so the first call returns item 1. At the last item it
            // returns false and steps past the end, and the call after that wraps to item 0. With
            // 3 items, index 2 goes to 3 (false), then to 0 (item 0).
            if (index == currentConfigurations.Count - 1)
            {
                item = null;
                index++;
                return false;
            }

            if(index >= currentConfigurations.Count)
            {
                index = 0;
                item = currentConfigurations[index];
                return true;
            }

            item = currentConfigurations[++index];
            return true;
        }

        /// <summary>
        /// The view is appended rather than rebuilt, so the position stays put. An item of another
        /// type than the active filter's is kept but not shown.
        /// </summary>
        public void Add(ConfigurationItem item)
        {
            configurations.Items.Add(item);
            // If the cursor was past the end, it now points at the added item. With 2 items and
            // index 2, CurrentItem becomes the new one.
            if (allConfigurationTypes || item.Type == configurationType)
                currentConfigurations.Add(item);
        }

        public bool RemoveCurrentItem()
        {
            if(index >= 0 && index < currentConfigurations.Count)
            {
                ConfigurationItem item = CurrentItem;
                // List.Remove drops only the first equal entry from each list.
                configurations.Items.Remove(item);
                currentConfigurations.Remove(item);

                // Removing the last item moves the cursor back onto the new last item, so 3 items
                // at index 2 become 2 items at index 1. When the view empties, the index stays 0
                // and CurrentItem returns null.
                if(index == currentConfigurations.Count && index != 0)
                {
                    index--;
                }

                return true;
            }
            return false;
        }
    }
}
