/*
 * Central store for scanner settings: compile-time defaults for network addressing, scan-cycle
 * counts and setup delays, plus static values shared across the process. The scanner id, license
 * key and software version each sit behind their own lock object, so reads and writes from
 * different threads see whole values; IsShutdown has no lock. The version comes from a path.
 * SetSWVersion parses it into major, minor and build, SwVersionInt packs those into one int
 * through GenerateVersionNumber, and SwVersionString joins them with dots. The public
 * PathToVersion applies the same parsing to any path and returns the packed number, or 0 when
 * parsing fails.
 */
using System;

namespace Scanner.Util
{
    class GeneralParams
    {
        // Scanner params:
        // ---------------

        // Default Dhcp Status
        public const bool DEFAULT_DHCP_STATUS = false;
        // Default Scanner Gateway Address
        public const string STATIC_DEFAULT_GATEWAY = "192.168.10.1";
        // Default Scanner IP Address
        public const string STATIC_IP_ADDRESS = "192.168.10.196";
        // Default Scanner Subnet Mask
        public const string STATIC_SUBNET_MASK = "255.255.255.0";
        // Default Scanner Domain Name
        public const string DEFAULT_DOMAIN = "";


        // Const: (100000) Scan Cycles Before Each Full Panel Scan
        public const int DEFAULT_SCAN_CYCLES_BEFORE_FULL_PANEL_SCAN = 100000;

        // Const: (1000000) Scan Cycles Before Each Full Patch Cord Scan
        public const int DEFAULT_SCAN_CYCLES_BEFORE_FULL_PATCH_CORD_SCAN = 1000000;

        // Const: (0) delay to setup panel (in seconds)
        public const int DEFAULT_DELAY_TO_SETUP_PANEL = 0;

        // Const: (0) delay to setup port (in seconds)
        public const int DEFAULT_DELAY_TO_SETUP_PORT = 0;


        // Static data - shared across scanner instances
        private static object _scannerIdLocker = new object();
        private static short _scannerId = 0;
        public static short ScannerId
        {
            get
            {
                short res;
                lock (_scannerIdLocker)
                {
                    res = _scannerId;
                }
                return res;
            }
            set
            {
                lock (_scannerIdLocker)
                {
                    _scannerId = value;
                }
            }
        }

        private static object _scannerLicenseKeyLocker = new object();
        private static Guid _scannerLicenseKey = Guid.Empty;
        public static Guid ScannerLicenseKey
        {
            get
            {
                Guid res;
                lock (_scannerLicenseKeyLocker)
                {
                    res = _scannerLicenseKey;
                }
                return res;
            }
            set
            {
                lock (_scannerLicenseKeyLocker)
                {
                    _scannerLicenseKey = value;
                }
            }
        }

        /// <summary>
        /// A plain static field with no lock, unlike the values around it.
        /// </summary>
        public static bool IsShutdown = false;

        private static object _versionLocker = new object();
        private static int _versionMajor = 0;
        private static int _versionMinor = 0;
        private static int _versionBuild = 0;

        public static int SwVersionInt
        {
            get
            {
                int res;
                lock (_versionLocker)
                {
                    res = GenerateVersionNumber(_versionMajor, _versionMinor, _versionBuild);
                }
                return res;
            }
        }
        public static string SwVersionString
        {
            get
            {
                string res;
                lock (_versionLocker)
                {
                    res = _versionMajor + "." + _versionMinor + "." + _versionBuild;
                }
                return res;
            }
        }

        public static void SetSWVersion(string path)
        {
            lock (_versionLocker)
            {
                try
                {
                    // The out arguments are the shared fields themselves. They are zeroed before
                    // parsing and written as each token is parsed, so a failed parse leaves 0 in
                    // every part not reached instead of the previous version.
                    if (!PathToVersion(path, out _versionMajor, out _versionMinor, out _versionBuild))
                    {
                        return;
                    }
                }
                catch (Exception) { return; }
            }
        }

        public static int GenerateVersionNumber(int major, int minor, int build)
        {
            // Major goes into bits 16 and up, minor into bits 8 to 15, and build into bits 0 to 7.
            // For example, 2.3.4 gives 131072 + 768 + 4 = 131844. Minor and build must stay within
            // 0 to 255, or they run into the next field.
            return (major << 16) | (minor << 8) | build;
        }

        /// <summary>
        /// Any path that cannot be parsed returns 0, the same number that version 0.0.0 produces.
        /// </summary>
        public static int PathToVersion(string path)
        {
            try
            {
                int major, minor, build;
                if (!PathToVersion(path, out major, out minor, out build))
                {
                    return 0;
                }
                else
                {
                    return GenerateVersionNumber(major, minor, build);
                }
            }
            catch (Exception) { return 0; }
        }

        private static bool PathToVersion(string path, out int major, out int minor, out int build)
        {
            major = 0;
            minor = 0;
            build = 0;
            try
            {
                // Needs at least four '_'-separated tokens. Token 0 is ignored, tokens 1 and 2 are
                // major and minor, and token 3 up to its first backslash is the build. For
                // example, "app_1_2_37\bin" gives 1, 2 and 37, which packs to 66085.
                string[] tokens = path.Split('_');
                if (tokens.Length < 4)
                {
                    return false;
                }
                // Convert.ToInt16 throws on text that is not numeric or is outside -32768 to
                // 32767; the catch turns that into false.
                major = Convert.ToInt16(tokens[1]);
                minor = Convert.ToInt16(tokens[2]);
                string bLine = tokens[3];
                tokens = bLine.Split('\\');
                build = Convert.ToInt16(tokens[0]);
                return true;
            }
            catch (Exception) { return false; }
        }
    }

}
