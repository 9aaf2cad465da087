/*
 * Keeps the scanner's settings as one shared set of key/value pairs, read from and written to an
 * XML file under the install directory with XmlSerializer. Instance loads the set lazily through
 * Load, which falls back to a backup file when the main file cannot be read, marks certain keys as
 * not visible and writes the result back. Readers, writers and Save share one lock object, and
 * every change sets a dirty flag so that Save writes only when something changed. Each successful
 * write pushes the panel and port delays to the hardware layer, and string lookups expand an
 * install-directory placeholder and a branded web service name.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using Microsoft.Win32;
using System.Threading;

using Scanner.Console;
using Scanner.WebService;
using Scanner.Hardware;

namespace Scanner.Util
{
    [XmlRoot("Configuration")]
    public class Configuration
    {
        /// <summary>
        /// KEY_ constants are the keys of the pair map; the NAME_ constants pair some of those keys
        /// with readable text.
        /// </summary>
        public static readonly string KEY_SCANNER_ID                    = "SCANNER_ID";
        public static readonly string KEY_REMOTE_CONFIG_IP              = "REMOTE_CONFIG_IP";
        public static readonly string KEY_REMOTE_CONFIG_PORT            = "REMOTE_CONFIG_PORT";
        public static readonly string KEY_DATABASE_DATA_SOURCE          = "DATABASE_DATA_SOURCE";
        public static readonly string KEY_DATABASE_CREATE_SCRIPT        = "DATABASE_CREATE_SCRIPT";
        public static readonly string KEY_SCANNER_BAUDRATE              = "SCANNER_BAUDRATE";
        public static readonly string KEY_SCANNER_USB_BRIDGE_TIMEOUT    = "SCANNER_USB_BRIDGE_TIMEOUT";
        public static readonly string KEY_CONDUCT_FULL_PANEL_SCAN       = "CONDUCT_FULL_PANEL_SCAN";
        public static readonly string KEY_CONDUCT_FULL_PATCHCORD_SCAN   = "CONDUCT_FULL_PATCHCORD_SCAN";
        public static readonly string KEY_USER_TABLE_FILE_NAME          = "USER_TABLE_FILE_NAME";
        public static readonly string KEY_SCANNING_METHOD               = "SCANNING_METHOD";
        public static readonly string KEY_PANEL_DELAY                   = "PANEL_DELAY";
        public static readonly string KEY_PORT_DELAY                    = "PORT_DELAY";
        public static readonly string KEY_CONNECT_TYPE                  = "CONNECT_TYPE";
        public static readonly string NAME_CONNECT_TYPE                 = "Scanner Connect Type";
        public static readonly string KEY_WEB_SERVICE_ADDRESS           = "WEB_SERVICE_ADDRESS";
        public static readonly string NAME_WEB_SERVICE_ADDRESS          = "Web Service Address";
        public static readonly string KEY_OUTLET_RETRIES_DOWN           = "OUTLET_RETRIES_DOWN";
        public static readonly string NAME_OUTLET_RETRIES_DOWN          = "Outlet retries (down)";
        public static readonly string KEY_SUCCESS_RETRIES_DOWN          = "SUCCESS_RETRIES_DOWN";
        public static readonly string NAME_SUCCESS_RETRIES_DOWN         = "Outlet successful retries (down)";
        public static readonly string KEY_OUTLET_RETRIES_UP             = "OUTLET_RETRIES_UP";
        public static readonly string NAME_OUTLET_RETRIES_UP            = "Outlet retries (up)";
        public static readonly string KEY_SUCCESS_RETRIES_UP            = "SUCCESS_RETRIES_UP";
        public static readonly string NAME_SUCCESS_RETRIES_UP           = "Outlet successful retries (up)";
        public static readonly string KEY_DISCONNECTION_WO_LED_DELAY    = "DISCONNECTION_WO_LED_DELAY";
        public static readonly string NAME_DISCONNECTION_WO_LED_DELAY   = "Disconnection WO LED delay";
        public static readonly string KEY_PORT_SCAN_THRESHOLD           = "PORT_SCAN_THRESHOLD";
        public static readonly string NAME_PORT_SCAN_THRESHOLD          = "Port scan threshold";
        public const string RegKeyRoot = "SOFTWARE";
        /// <summary>
        /// Under HKLM, this key's InstallPath value gives the install directory used by InstallDir
        /// and by the backup restore in Load.
        /// </summary>
        public const string RegKeyAppRoot = @"Software\ZENMEZO";
        public const string RegValueDbPath = "PrevInstallPath";
        public const string RegKeyIP = @"Comm\EMAC1\Parms\TCPIP";
        public const string RegKeyImageVer = @"SOFTWARE\ImageVersion";
        public const string RegKeyEbootVer = @"SOFTWARE\EbootVersion";
        public const string RegKeyIdent = @"Ident";
        public const string DEFAULT_WEB_SERVICE_ADDRESS = "192.168.10.1";

        /// <summary>
        /// Each key listed here has its Pair forced to visible = false on every Load, and the
        /// change is then saved back to the file.
        /// </summary>
        private static List<String> _hiddenConfKeys = new List<String>(new String[] 
        {
            KEY_REMOTE_CONFIG_IP,
            KEY_REMOTE_CONFIG_PORT,
            KEY_DATABASE_DATA_SOURCE,
            KEY_USER_TABLE_FILE_NAME,
            KEY_SCANNER_BAUDRATE,
            KEY_SCANNER_USB_BRIDGE_TIMEOUT
        });

        /// <summary>
        /// Static initializers run in textual order, so these paths call InstallDir first;
        /// m_installDir's own null initializer, further down, runs afterwards and clears the cached
        /// value, so InstallDir computes it again on its next use.
        /// </summary>
        private static string m_fileName = InstallDir + "\\CONF.XML";
        private static string m_fileName_backup = InstallDir + "\\CONF_Backup.XML";
        private static Configuration m_instance = null;
        public static string scannerState = "CONFIG_SCANNER_STATE";

        /// <summary>
        /// The map holds the same Pair objects that Pairs returns and that Set edits in place,
        /// keyed by each Pair's key.
        /// </summary>
        private Dictionary<string, Pair> m_map;
        private bool m_isDirty;

        /// <summary>
        /// createSyncObj guards only first creation. The other three fields are one object, so get,
        /// set and save exclude each other, and a thread already holding it can re-enter through
        /// any of them.
        /// </summary>
        private static object createSyncObj = new object();
        private static object getSyncObj    = new object();
        private static object setSyncObj    = getSyncObj;
        private static object saveSyncObj   = getSyncObj;

        private Configuration()
        {
            m_map = new Dictionary<string, Pair>();
            m_isDirty = false;
        }

        /// <summary>
        /// Exposes the lock shared by Save, Set and the getters, so outside code can hold it across
        /// several calls.
        /// </summary>
        public object SaveSyncObj
        {
            get
            {
                return saveSyncObj;
            }
        }

        ~Configuration()
        {
        }
        public static Configuration Instance
        {
            get
            {
                // Double-checked so the lock is taken only before the first load; if Load leaves
                // m_instance null, a later access runs Load again.
                if (m_instance == null)
                    lock (createSyncObj)
                        if (m_instance == null)
                            Load();
                return m_instance;
            }
        }

        /// <summary>
        /// Returns false only when the backup path also throws. The final Save writes only if the
        /// Pairs setter or the hiding loop marked the instance dirty.
        /// </summary>
        public static bool Load()
        {
            TextReader reader = null;
            
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                reader = new StreamReader(m_fileName);
                m_instance = (Configuration)serializer.Deserialize(reader);
                reader.Close();

                //hide sensitive registry configurations
                foreach (String key in _hiddenConfKeys)
                {
                    Pair confPair;
                    if (m_instance.m_map.TryGetValue(key, out confPair))
                    {
                        if (confPair.visible)
                        {
                            confPair.visible = false;
                            m_instance.m_isDirty = true;
                        }
                    }
                }
                m_instance.Save();
            }
            catch (ThreadAbortException) { }
            catch (Exception)
            {
                // Fallback: read the backup file, hide the listed keys, copy the backup over
                // CONF.xml in the registry's InstallPath directory, then Save the masked state
                // over that copy.
                try
                {
                    // Closes a reader left open by a failed parse so the main file's handle is
                    // released before File.Copy overwrites it.
                    if (reader != null)
                        reader.Close();
                    XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                    reader = new StreamReader(m_fileName_backup);
                    m_instance = (Configuration)serializer.Deserialize(reader);
                    reader.Close();

                    //hide sensitive registry configurations
                    foreach (String key in _hiddenConfKeys)
                    {
                        Pair confPair;
                        if (m_instance.m_map.TryGetValue(key, out confPair))
                        {
                            if (confPair.visible)
                            {
                                confPair.visible = false;
                                m_instance.m_isDirty = true;
                            }
                        }
                    }

                    //Copy back up conf file over
                    RegistryKey regApp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegKeyAppRoot, true);
                    string path = regApp.GetValue("InstallPath").ToString();
                    string filetocopy = path + "\\CONF_Backup.xml";
                    string destination = path + "\\CONF.xml";
                    File.Copy(filetocopy, destination, true);

                    m_instance.Save();

                    Log.Instance.WriteLine(
                        "Scanner configuration parameters were restored to default",
                        Log.Severity.Info);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Log.Instance.WriteLine(
                        "Error loading configuration file:/" + m_fileName + " error:" + ex.Message,
                        Log.Severity.CriticalError);
                    // m_instance can still hold backup data here if the failure came after
                    // deserializing.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A clean instance returns true at once without calling UpdateDelays. The dirty flag is
        /// cleared only after a full write, so a failed write leaves it set and the next Save tries
        /// again.
        /// </summary>
        public bool Save()
        {
            if (!m_isDirty)
                return true;

            lock (saveSyncObj)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                    XmlTextWriter writer = new XmlTextWriter(m_fileName, System.Text.Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;
                    // Serialize reads the Pairs getter, which locks getSyncObj; that is the
                    // saveSyncObj already held, so the lock is re-entered rather than waited on.
                    serializer.Serialize(writer, this);
                    writer.Close();
                    m_isDirty = false;
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    Log.Instance.WriteLine(
                        "Error saving configuration file:" + m_fileName + " error:" + e.Message,
                        Log.Severity.CriticalError);
                    return false;
                }
            }
            UpdateDelays();
            return true;
        }

        /// <summary>
        /// XmlSerializer uses this property in both directions. The setter replaces the whole map,
        /// ignores null and throws ArgumentException from Add on a duplicate key; the getter
        /// returns a new array of the same Pair references.
        /// </summary>
        [XmlElement("pair")]
        public Pair[] Pairs
        {
            set      
            { 
                if(value == null)
                    return;
                m_map.Clear();
                foreach(Pair p in value)
                    m_map.Add(p.key, p);
                m_isDirty = true;
            }
            get
            {
                lock (getSyncObj)
                {
                    Pair[] array = new Pair[m_map.Count];
                    m_map.Values.CopyTo(array, 0);
                    return array;
                }
            }
        }

        /// <summary>
        /// Returns false with 0 only for a missing key; a stored value that is not a number makes
        /// int.Parse throw instead, while "250" yields 250.
        /// </summary>
        public bool TryGetValue(string key, out int value)
        {
            value = 0;
            string valueStr;
            if (!TryGetValue(key, out valueStr))
                return false;
            value = int.Parse(valueStr);
            return true;
        }

        /// <summary>
        /// Like the int overload, but a value outside -32768..32767, such as "40000", makes
        /// short.Parse throw OverflowException.
        /// </summary>
        public bool TryGetValue(string key, out short value)
        {
            value = 0;
            string valueStr;
            if (!TryGetValue(key, out valueStr))
                return false;
            value = short.Parse(valueStr);
            return true;
        }

        /// <summary>
        /// Missing key gives false and null. For a value "$(INSTALLDIR)\db.sdf" with install
        /// directory C:\App, the result is "C:\App\db.sdf".
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            value = null;
            lock (getSyncObj)
            {
                Pair pair;
                if (!m_map.TryGetValue(key, out pair))
                    return false;

                value = pair.value;

                //substitute value if it contains variable, that needs to be replaced
                if (value != null)
                    value = value.Replace("$(INSTALLDIR)", InstallDir);

                //the only substitution (for now) to make is the web service address based on the branding
                if (value != null && value.IndexOf("WEB_SERVICE_NAME") >= 0)
                {
                    string brandedValue = null;
                    // On success the stored value itself is replaced and saved, so later reads of
                    // this key return the branded text without substitution.
                    if (SetBrandedValue(key, value, out brandedValue))
                        value = brandedValue;
                }
            }

            return true;
        }

        /// <summary>
        /// Set the configuration to the branded value if the key is the webservices AND if the
        /// branded value has been set successfully.
        /// 
        /// If the config is not set then return false.
        /// 
        /// </summary>
        private bool SetBrandedValue(string key, string value, out string brandedValue)
        {
            brandedValue = null;
            // Set and Save run while TryGetValue holds getSyncObj. setSyncObj and saveSyncObj are
            // the same object as getSyncObj, so the nested locks are re-entered by this thread.
            if (key.Equals(Configuration.KEY_WEB_SERVICE_ADDRESS) && BrandConfiguration.Instance.TryGetBrandedText(value, "WEB_SERVICE_NAME", out brandedValue))
            {
                // Set changes only a key already in the map; if the key is absent nothing is
                // stored, yet true is still returned.
                Set(Configuration.KEY_WEB_SERVICE_ADDRESS, brandedValue);
                Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles only the web service address key and returns false for any other. It stores the
        /// default address followed by "/{WEB_SERVICE_NAME}", branded when branding succeeds and as
        /// the raw template otherwise.
        /// </summary>
        public bool SetDefaultValue(string key)
        {            
            if (key.Equals(Configuration.KEY_WEB_SERVICE_ADDRESS)) 
            {
                string defaultValue = Configuration.DEFAULT_WEB_SERVICE_ADDRESS + "/{WEB_SERVICE_NAME}";
                string brandedValue = null;
                if (SetBrandedValue(key, defaultValue, out brandedValue))
                    return true;

                Set(Configuration.KEY_WEB_SERVICE_ADDRESS, defaultValue);
                Save();
                return true;                
            }
            return false;
        }

        /// <summary>
        /// Unknown keys return false and change nothing. The Pair is edited in place and only
        /// marked dirty; nothing reaches the file until Save runs.
        /// </summary>
        public bool Set(string key, string value)
        {
            lock (setSyncObj)
            {
                if (!m_map.ContainsKey(key))
                    return false;

                m_map[key].value = value;
                m_isDirty = true;
            }
            return true;
        }

        /// <summary>
        /// Adds the pair or replaces any pair with the same key, and always marks the instance
        /// dirty.
        /// </summary>
        public void AddPair(Pair pair)
        {
            lock (setSyncObj)
            {
                m_map[pair.key] = pair;
                m_isDirty = true;
            }
        }

        /// <summary>
        /// Removing a key that is not present neither changes the map nor marks it dirty.
        /// </summary>
        public void RemoveKey(string key)
        {
            lock (setSyncObj)
            {
                if (m_map.ContainsKey(key))
                {
                    m_map.Remove(key);
                    m_isDirty = true;
                }
            }
        }

        private static string m_installDir = null;
        /// <summary>
        /// Any registry error is swallowed. Without an InstallPath value, the path falls back to
        /// two directory levels above the calling assembly's first module; for example
        /// C:\App\bin\Scanner.exe gives C:\App. A trailing backslash is trimmed so callers can
        /// append "\\CONF.XML".
        /// </summary>
        internal static string InstallDir
        {
            get
            {
                if (m_installDir == null)
                {
                    try
                    {
                        RegistryKey regApp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegKeyAppRoot, false);
                        if (regApp != null)
                            m_installDir = (string)regApp.GetValue("InstallPath");
                    }
                    catch { }

                    if (m_installDir == null)
                    {
                        m_installDir = Assembly.GetCallingAssembly().GetModules()[0].FullyQualifiedName;
                        m_installDir = Path.GetDirectoryName(m_installDir);
                        m_installDir = Path.GetDirectoryName(m_installDir);
                    }

                    if (m_installDir != null && m_installDir.EndsWith("\\"))
                        m_installDir = m_installDir.Substring(0, m_installDir.Length - 1);
                }
                return m_installDir;
            }
        }

        public static PoeMode DefaultPoeMode
        {
            get
            {
                // Fixed value that does not depend on the loaded configuration.
                return PoeMode.TypeA;
            }
        }

        /// <summary>
        /// Called after each successful Save. Missing keys leave the delays at 0, and a parse error
        /// is logged at Error severity rather than thrown.
        /// </summary>
        internal void UpdateDelays()
        {
            try
            {
                int panelDelay = 0;
                int portDelay = 0;
                TryGetValue(KEY_PANEL_DELAY, out panelDelay);
                TryGetValue(KEY_PORT_DELAY, out portDelay);
                HardwareAbstractionLayerImpl.SetDelays(panelDelay, portDelay);
            
            }
            catch(ThreadAbortException){}
            catch(Exception e)
            {
                Log.Instance.WriteLine("Failed to set delays. Error:" + e.Message, Log.Severity.Error);
            }
        }

        /// <summary>
        /// A string is returned as it is, and a string array gives its first element or "" when
        /// empty. Any other value uses ToString, so null ends in a NullReferenceException.
        /// </summary>
        public static string RegVal2Str(object value)
        {
            if (value is string)
                return value as string;
            else if (value is string[])
            {
                string[] array = value as string[];
                if (array.Length == 0)
                    return "";
                else
                    return array[0];
            }
            return value.ToString();
        }
    }
}
