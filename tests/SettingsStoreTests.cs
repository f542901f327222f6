/*
 * Checks that SettingsStore saves and loads its values and that it falls back to defaults when the
 * file is missing or malformed. Each instance points XDG_DATA_HOME at a new folder under a unique
 * temporary root, and Dispose restores the previous value and deletes the root.
 */
using System;
using System.IO;
using System.Linq;
using Talrator.EvraBex.Client.DiagnositicsUtility;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    /// <summary>
    /// Mono takes LocalApplicationData from XDG_DATA_HOME, so each test points it at its own
    /// folder that does not exist yet. The facts of one class run one after another.
    /// </summary>
    public class SettingsStoreTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "SettingsStoreTests-" + Guid.NewGuid());
        /// <summary>
        /// Saved so that Dispose can put the variable back as it was, including when it was unset.
        /// </summary>
        private readonly string _oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public SettingsStoreTests()
        {
            Directory.CreateDirectory(_root);
            // The "data" folder is not created here, so SaveSettings has to create its own storage
            // path.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldDataHome);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            var saved = new SettingsStore { Server = "127.0.0.1", RPCPort = "42023", RMSPort = "42016", User = "operator" };

            Assert.True(saved.SaveSettings());

            var loaded = SettingsStore.LoadSettings();
            Assert.Equal(new[] { "127.0.0.1", "42023", "42016", "operator" }, new[] { loaded.Server, loaded.RPCPort, loaded.RMSPort, loaded.User });
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<SettingsStore><Server>127.0.0.1</Server><RPCPort>1")]
        public void MissingOrMalformedFileGivesDefaults(string content)
        {
            if (content != null)
            {
                // A real save first places the file wherever the store keeps it, and the truncated
                // XML then overwrites that file.
                new SettingsStore { Server = "127.0.0.1", RPCPort = "1" }.SaveSettings();
                // Single requires that the save left exactly one XML file under the root.
                File.WriteAllText(Directory.GetFiles(_root, "*.xml", SearchOption.AllDirectories).Single(), content);
            }

            var loaded = SettingsStore.LoadSettings();
            // Both the missing file and the malformed file give the same defaults: an empty server
            // and user, and ports 41023 and 41016.
            Assert.Equal(new[] { "", "41023", "41016", "" }, new[] { loaded.Server, loaded.RPCPort, loaded.RMSPort, loaded.User });
        }
    }
}
