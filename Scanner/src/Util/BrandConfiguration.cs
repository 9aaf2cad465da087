/*
 * Brand key/value settings loaded from BRANDCONF.XML in the install directory with XmlSerializer
 * and held in a lazily created singleton. Deserialization hands the pair elements to the
 * BrandConfPairs setter, which copies them into a private dictionary, and the getter rebuilds an
 * array from that dictionary. Callers look values up with TryGetValue or substitute them into text
 * wherever the key appears in braces. If loading fails the error is logged and Instance returns
 * null, and each later access tries loading again.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using Scanner.Console;

namespace Scanner.Util
{
    /// <summary>
    /// One pair element; both fields map to attributes, as in &lt;pair key="BRAND_NAME"
    /// value="X"/&gt;.
    /// </summary>
    public class BrandConfPair
    {
        [XmlAttribute("key")]
        public String key;
        [XmlAttribute("value")]
        public String value;

        public BrandConfPair()
        {
            // we need a parameterless constructor
        }

        public BrandConfPair(String key, String value)
        {
            this.key = key;
            this.value = value;
        }
    }

    [XmlRoot("BrandConf")]
    public class BrandConfiguration
    {
        /// <summary>
        /// Key names expected in the file, passed as plain strings to TryGetValue or
        /// TryGetBrandedText.
        /// </summary>
        public const String BRAND_NAME = "BRAND_NAME";
        public const String BRAND_ID = "BRAND_ID";
        public const String WEB_SERVICE_NAME = "WEB_SERVICE_NAME";

        /// <summary>
        /// Built from InstallDir when the class is first initialized, so the file path is fixed for
        /// the life of the process.
        /// </summary>
        private static String m_fileName = InstallDir + "\\BRANDCONF.XML";
        private static BrandConfiguration m_instance = null;
        private static object createSyncObj = new object();
        private static object getSyncObj = new object();

        public static BrandConfiguration Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (createSyncObj)
                    {
                        // The inner check stops a thread that waited on the lock from loading the
                        // file again after another thread has finished.
                        if (m_instance == null)
                        {
                            // Load assigns m_instance itself; if it fails the instance stays null.
                            Load();
                        }
                    }
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Creates the empty map that the BrandConfPairs setter adds to during deserialization.
        /// </summary>
        private BrandConfiguration() { m_map = new System.Collections.Generic.Dictionary<String, String>(); }

        public static bool Load()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(BrandConfiguration));
                TextReader reader = new StreamReader(m_fileName);

                // Replaces any earlier instance with the one just read from the file.
                m_instance = (BrandConfiguration)serializer.Deserialize(reader);
                reader.Close();
            }
            catch (Exception e)
            {
                Scanner.Console.Log.Instance.WriteLine("Error loading brand configuration file:/"+m_fileName+" error:" + e.Message, Scanner.Console.Log.Severity.CriticalError);
                return false;
            }
            return true;
        }

        private System.Collections.Generic.Dictionary<String, String> m_map;

        [XmlElement("pair")]
        public BrandConfPair[] BrandConfPairs
        {
            get
            {
                // copy map into this array
                BrandConfPair[] brandConfPairArray = new BrandConfPair[m_map.Count];
                int index = 0;

                foreach (KeyValuePair<String, String> pair in m_map)
                {
                    brandConfPairArray[index++] = new BrandConfPair(pair.Key, pair.Value);
                }

                return brandConfPairArray;
            }
            set
            {
                // A null array leaves the map unchanged.
                if (value == null)
                    return;

                // copy pairs into map (will be serialized into config file later)
                foreach (BrandConfPair pair in value)
                {
                    // Dictionary.Add throws on a repeated key, so two pairs with the same key make
                    // deserialization fail and Load return false.
                    m_map.Add(pair.key, pair.value);
                }
            }
        }

        public bool TryGetValue(String key, out String value)
        {
            value = null;

            // The lock serializes lookups; the map is filled only during deserialization.
            lock (getSyncObj)
            {
                if (m_map.TryGetValue(key, out value) == false)
                    return false;
            }
            return true;
        }

        private String ConvertKeyToParam(String key)
        {
            return "{" + key + "}";
        }

        public bool TryGetBrandedText(String text, String key, out String brandedText)
        {
            brandedText = null;

            String value = null;
            if (TryGetValue(key, out value) == false)
                return false;

            // Every occurrence of the braced key is replaced: with value "X", "Welcome to
            // {BRAND_NAME}" becomes "Welcome to X". For an unknown key, brandedText stays null and
            // false is returned.
            brandedText = text.Replace(ConvertKeyToParam(key), value);
            return true;
        }

        // =================================
        // COPIES OF Configuration.cs METHODS
        // =================================
        internal static String InstallDir
        {
            get
            {
                if (m_installDir == null)
                {
                    // Full path of the calling assembly's first module; for
                    // C:\App\startup\Scanner.exe the two GetDirectoryName calls below give C:\App.
                    m_installDir = System.Reflection.Assembly.GetCallingAssembly().GetModules()[0].FullyQualifiedName;
                    m_installDir = Path.GetDirectoryName(m_installDir);

                    // The scanner (process) should be runnig from a subdirectory (startup) so we should move
                    // one directory "up" to compute the installation directory.
                    m_installDir = Path.GetDirectoryName(m_installDir);
                }
                // GetDirectoryName keeps the separator on a root, so an exe in C:\startup yields
                // "C:\"; dropping it lets callers append "\\BRANDCONF.XML" without doubling the
                // backslash.
                if (m_installDir != null && m_installDir.EndsWith("\\"))
                {
                    m_installDir = m_installDir.Substring(0, m_installDir.Length - 1);
                }
                return m_installDir;
            }
        }
        private static string m_installDir = null;
        
    }
    
}
