/*
 * Checks the shared utilities against real inputs. ServerSettings.Load reads ServerConfig.xml into
 * settings and logs any failure, AESEncryption.DecryptBase64 turns base64 ciphertext back into
 * plain passwords, and Utilities.SituationsEnabledGenerator builds the full situation list. The
 * generator tests start from nothing and from a partial stored list. They pin the total of 31
 * entries, the ID numbering and which stored objects survive by reference. Only the first test
 * reads the config file that ships beside the tests.
 */
using System;
using System.IO;
using System.Linq;
using Talrator.EvraBex.Common.Utilities;
using Talrator.EvraBex.Server.SDKDriver;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    public class CommonUtilitiesTests
    {
        [Fact]
        public void ShippedConfigLoadsAndItsPasswordsDecrypt()
        {
            // The relative path is resolved against the working directory, and TestLog collects
            // whatever Load reports.
            var settings = ServerSettings.Load("ServerConfig.xml", new TestLog());

            // Assert.Single checks that the config holds exactly one panel system and returns it
            // for the field checks below.
            var p2000 = Assert.Single(settings.JCIP2000Systems);
            Assert.Equal("127.0.0.1", p2000.JCIP2000IP);
            Assert.Equal(41023, p2000.JCIP2000RPCPort);
            Assert.Equal(41016, p2000.JCIP2000Port);
            // The stored panel password is ciphertext, and decrypting it must give
            // TestSite.Password, which ties the config to the test site.
            Assert.Equal(TestSite.Password, AESEncryption.DecryptBase64(p2000.JCIP2000Password, "AES_KEY_PLACEHOLDER"));
            Assert.Equal("vxpass", AESEncryption.DecryptBase64(settings.PelcoPass, "<AES_KEY_PLACEHOLDER>"));
            // GetCameraList must return at least one camera for the first configured camera
            // entry's connection string and point GUID.
            Assert.NotEmpty(settings.GetCameraList(settings.PelcoCameras[0].ConnectionString, settings.PelcoCameras[0].PointGuid));
        }

        [Fact]
        public void MissingOrMalformedConfigIsLoggedAndGivesDefaults()
        {
            var malformed = Path.GetTempFileName();
            // The XML is cut off mid-element, so the file exists but parsing fails.
            File.WriteAllText(malformed, "<ServerSettings><PelcoPort>x");
            // Two failure cases go through the same checks: a fresh GUID-named path that does not
            // exist yet, and the truncated file.
            foreach (var path in new[] { Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), malformed })
            {
                var log = new TestLog();
                var settings = ServerSettings.Load(path, log);
                Assert.Empty(settings.JCIP2000Systems);
                // After a failed load SituationsEnabled stays null, so callers must not assume it
                // is filled.
                Assert.Null(settings.SituationsEnabled);
                // Each error line must name the path it failed on, so the two cases can be told
                // apart in the log.
                Assert.Contains(log.Lines, l => l.StartsWith("Error") && l.Contains(path));
            }
        }

        /// <summary>
        /// The literal was produced by the openssl command below, so this pins DecryptBase64 to the
        /// salted, PBKDF2-derived AES-256-CBC format that the command writes.
        /// </summary>
        [Fact]
        public void DecryptsTheDocumentedOpensslFormat()
        {
            // printf '%s' 'vxpass' | openssl enc -aes-256-cbc -pbkdf2 -a -A -pass 'pass:<AES_KEY_PLACEHOLDER>'
            Assert.Equal("vxpass", AESEncryption.DecryptBase64("U2OctJLlZ00GYxhUSQ0wcFzTDq8QN4wEjZIN1GfqRzi=", "<AES_KEY_PLACEHOLDER>"));
        }

        [Fact]
        public void GeneratorFillsAnEmptyList()
        {
            // Passing null means there is no stored list, so every entry is built from scratch.
            var list = Utilities.SituationsEnabledGenerator(null);

            Assert.Equal(18 + 13, list.Length);
            // On a fresh list the IDs run 1 to 31 in list order with no gaps, so each ID is its
            // position plus one.
            Assert.Equal(Enumerable.Range(1, list.Length), list.Select(s => s.ID));
            var fire = list.Single(s => s.EventType == "Fire Alarm");
            var fireSecure = list.Single(s => s.EventType == "Fire Alarm Secure");
            // The plain Fire Alarm entry is enabled, needs no acknowledgement and has no
            // sub-situations, while its Secure partner needs acknowledgement.
            Assert.True(fire.isEnabled && !fire.isACKNeeded && fire.SubSituations == null);
            Assert.True(fireSecure.isEnabled && fireSecure.isACKNeeded);
            Assert.Equal("external/JCIP2000/Fire Alarm", fire.SituationType);
            // Badge Data gets no Secure entry.
            Assert.DoesNotContain(list, s => s.EventType == "Badge Data Secure");
            var badgeSubs = list.Single(s => s.EventType == "Badge Data").SubSituations;
            // Badge Data carries one disabled sub-situation per HistoryTypes value. Each one uses
            // the enum value as its ID and a spaced name, so Invalid_Card becomes ID
            // (int)Invalid_Card with the name "Invalid Card".
            Assert.Equal(Enum.GetValues(typeof(BaseMessage.HistoryTypes)).Length, badgeSubs.Count);
            Assert.All(badgeSubs, s => Assert.False(s.isEnabled));
            Assert.Contains(badgeSubs, s => s.ID == (int)BaseMessage.HistoryTypes.Invalid_Card && s.EventType == "Invalid Card");
        }

        [Fact]
        public void GeneratorKeepsAPartialListAndAddsWhatIsMissing()
        {
            // A stored entry with ID 0 is given a new ID (1 here), but its stored flags must
            // survive: isEnabled stays false.
            var fire = new ServerSettings.Situations(0, "Fire Alarm", "dev", "Fire Alarm", 3, true, false);
            var badge = new ServerSettings.Situations(40, "Badge Data", "dev", "Badge Data", 2, false, true);
            // The custom sub-situation under the Invalid_Card ID must be kept as stored, and the
            // other HistoryTypes entries are added around it.
            badge.SubSituations = new System.Collections.Generic.List<ServerSettings.Situations>
            {
                new ServerSettings.Situations((int)BaseMessage.HistoryTypes.Invalid_Card, "Mine", "dev", "Mine", 1, true, true)
            };

            var list = Utilities.SituationsEnabledGenerator(new[] { fire, badge });

            // Stored objects are kept by reference and in stored order at the front of the list,
            // and the generated entries follow them.
            Assert.Same(fire, list[0]);
            Assert.Equal(1, fire.ID);
            Assert.False(fire.isEnabled);
            Assert.Same(badge, list[1]);
            Assert.Equal("Mine", badge.SubSituations.Single(s => s.ID == (int)BaseMessage.HistoryTypes.Invalid_Card).Name);
            Assert.Equal(Enum.GetValues(typeof(BaseMessage.HistoryTypes)).Length, badge.SubSituations.Count);
            // No second entry is added for a kind that was already stored.
            Assert.Single(list, s => s.EventType == "Fire Alarm");
            Assert.Single(list, s => s.EventType == "Fire Alarm Secure");
            // Added entries are numbered after the stored IDs: badge holds 40, so the first added
            // entry gets 41.
            Assert.Equal(41, list[2].ID);
            Assert.Equal(18 + 13, list.Length);

            // A replaced ID skips one that a later stored entry holds.
            var ids = Utilities.SituationsEnabledGenerator(new[] { new ServerSettings.Situations(0, "Fire Alarm", "dev", "Fire Alarm", 3, true, true),
                new ServerSettings.Situations(1, "Muster Alarm", "dev", "Muster Alarm", 3, true, true) }).Select(s => s.ID);
            // A sequence equals its own Distinct only when no ID repeats.
            Assert.Equal(ids.Distinct(), ids);
        }
    }
}
