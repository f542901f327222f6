/*
 * Stores four connection settings (server, two ports, user) as an XML file in the local
 * application data folder and reads them back. SaveSettings serializes the current instance into a
 * string and then writes it; LoadSettings deserializes from the same path. Both methods swallow
 * every exception: a failed save returns false, and a failed load falls back to a new instance
 * with the default ports.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Talrator.EvraBex.Client.DiagnositicsUtility
{
    [Serializable]
    public class SettingsStore
    {
        public String Server = "";

        /// <summary>
        /// Ports are held as strings, so nothing here checks their range, and a loaded file
        /// overwrites these defaults.
        /// </summary>
        public String RPCPort = "41023";

        public String RMSPort = "41016";

        public String User = "";

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build instances when
        /// deserializing.
        /// </summary>
        public SettingsStore()
        {
        }

        #region Save and Restore Settings

        /// <summary>
        /// Returns true after a successful write, false when the save failed.
        /// </summary>
        public Boolean SaveSettings()
        {
            try
            {

                // This path must match the one in LoadSettings, or saved settings will not be
                // found.
                String filePath = String.Format("{0}\\Talrator\\PelcoJCIP2000Driver\\PxPelcoEventDiagnosticApp.xml", 
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData));

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix and namespace pair keeps the xsi and xsd declarations off the
                // root element.
                ns.Add("", "");
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings()))
                {
                    new XmlSerializer(this.GetType()).Serialize(writer, this, ns);
                }

                // A new user has no Talrator folder yet, so it is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                System.IO.File.WriteAllText(filePath, sb.ToString());
                return true;

            }
            catch (Exception e)
            {

            }

            return false;
        }
        static public SettingsStore LoadSettings()
        {
            try
            {
                  // If the file is unreadable or malformed, the exception is caught and defaults
                  // are returned.
                  String filePath = String.Format("{0}\\Talrator\\PelcoJCIP2000Driver\\PxPelcoEventDiagnosticApp.xml",
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData));
            

                if (System.IO.File.Exists(filePath))
                {


                    TextReader doc = new StringReader(System.IO.File.ReadAllText(filePath));
                    XmlSerializer ser = new XmlSerializer(typeof(SettingsStore));
                    return ser.Deserialize(doc) as SettingsStore;

                }
            }
            catch (Exception e)
            {

            }

            // Reached when the file is missing or loading failed, giving an empty server and user.
            return new SettingsStore();        
        }
    }
    #endregion
}
