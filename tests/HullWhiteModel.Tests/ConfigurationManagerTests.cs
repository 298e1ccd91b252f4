/*
 * Checks that configuration items survive a save and reload through files in the working folder,
 * and how the manager's cursor moves over its items. The manager is static and reads the process's
 * working folder. So each test first switches that folder to a fresh temporary one and reloads,
 * which means no items from other tests or from the program are seen. Dispose switches back and
 * deletes the folder. The collection attribute stops these tests from running in parallel with any
 * other test collection, because the working folder belongs to the whole process.
 */
using System;
using System.IO;
using HullWhiteModel.Configuration;
using Xunit;

namespace HullWhiteModel.Tests
{
    /// <summary>
    /// ConfigurationManager reads the process's working folder and keeps a static instance.
    /// </summary>
    [CollectionDefinition("working folder", DisableParallelization = true)]
    public class WorkingFolderCollection
    {
    }

    [Collection("working folder")]
    public class ConfigurationManagerTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is built, before the constructor changes the folder, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string previous = Directory.GetCurrentDirectory();
        private readonly string folder = Directory.CreateTempSubdirectory("hw-config-").FullName;

        public ConfigurationManagerTests()
        {
            Directory.SetCurrentDirectory(folder);
            // Reloading after the switch makes the static instance start from the empty temporary
            // folder instead of keeping items loaded earlier.
            ConfigurationManager.ReloadConfiguration();
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SavedConfigurationsComeBackWithTheirTypesAndValues()
        {
            var manager = ConfigurationManager.GetInstance();
            manager.Add(new ConfigurationItem("plain", ConfigurationType.NelsonSiegel, new NelsonSiegelConfiguration(0.03, -0.01, 0.02, 2, 0.1, 0.01, 5, 1)));
            manager.Add(new ConfigurationItem("humped", ConfigurationType.Svensson, new SvenssonConfiguration(0.03, -0.01, 0.02, 0.005, 2, 5, 0.2, 0.02, 4, 12)));
            manager.Save();

            // Reloading replaces the instance, so the checks below see only what Save wrote to
            // disk, not the objects held in memory.
            ConfigurationManager.ReloadConfiguration();
            var reloaded = ConfigurationManager.GetInstance();
            Assert.Equal(2, reloaded.ItemsCount);
            // After a reload the cursor is expected to sit on the first saved item, in the order
            // the items were added.
            ConfigurationItem first = reloaded.CurrentItem;
            Assert.Equal("plain", first.Name);
            Assert.Equal(ConfigurationType.NelsonSiegel, first.Type);
            var plain = Assert.IsType<NelsonSiegelConfiguration>(first.Configuration);
            Assert.Equal(new[] { 0.03, -0.01, 0.02, 2, 0.1, 0.01, 5, 1 }, new[] { plain.Beta0, plain.Beta1, plain.Beta2, plain.Gamma, plain.A, plain.Sigma, plain.T, plain.Frequency });

            ConfigurationItem second;
            Assert.True(reloaded.MoveToNextItem(out second));
            Assert.Equal("humped", second.Name);
            Assert.Equal(ConfigurationType.Svensson, second.Type);
            var humped = Assert.IsType<SvenssonConfiguration>(second.Configuration);
            Assert.Equal(new[] { 0.03, -0.01, 0.02, 0.005, 2, 5, 0.2, 0.02, 4, 12 }, new[] { humped.Beta0, humped.Beta1, humped.Beta2, humped.Beta3, humped.Gamma, humped.Gamma2, humped.A, humped.Sigma, humped.T, humped.Frequency });
        }

        [Fact]
        public void NavigationWrapsThroughThePlacePastTheEndAndRemovalStepsBack()
        {
            var manager = ConfigurationManager.GetInstance();
            var items = new ConfigurationItem[3];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new ConfigurationItem("item " + i, ConfigurationType.NelsonSiegel, new NelsonSiegelConfiguration());
                manager.Add(items[i]);
            }

            ConfigurationItem item;
            // Two moves reach items[2], so after the adds the cursor sits on items[0]; a third
            // move goes to the place past the end at index 3, where CurrentItem is null and the
            // move reports false.
            Assert.True(manager.MoveToNextItem(out item));
            Assert.True(manager.MoveToNextItem(out item));
            Assert.Same(items[2], item);
            Assert.False(manager.MoveToNextItem(out item));
            Assert.Null(manager.CurrentItem);
            Assert.True(manager.MoveToNextItem(out item));
            Assert.Same(items[0], item);
            // Stepping back from items[0] reports false and lands on the place past the end, index
            // 3, from which the next step back reaches items[2].
            Assert.False(manager.MoveToPreviousItem(out item));
            Assert.Equal(3, manager.Index);
            Assert.True(manager.MoveToPreviousItem(out item));
            Assert.Same(items[2], item);

            // Removing items[2] leaves the cursor on the item before it, items[1].
            Assert.True(manager.RemoveCurrentItem());
            Assert.Same(items[1], manager.CurrentItem);
        }
    }
}
