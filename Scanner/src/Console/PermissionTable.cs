using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Collections.Generic;
using Scanner.Util;

namespace Scanner.Console
{
    [XmlRoot("PermissionTable")]
    public class PermissionTable
    {
        public static string CONFIG_TABLE_FILE_NAME = "PERMISSION_TABLE_FILE_NAME";

        /// <summary>
        /// Returns the cached table if there is one. A missing config key caches an empty table, so
        /// later calls never read the file. A failed read leaves the cache null, so the next call
        /// tries again.
        /// </summary>
        public static PermissionTable Load()
        {
            if (m_instance != null)
            {
                return m_instance;
            }

            string fileName;
            if (!Configuration.Instance.TryGetValue(CONFIG_TABLE_FILE_NAME, out fileName))
            {
                Log.Instance.WriteLine("Error loading users table, missing key:" + CONFIG_TABLE_FILE_NAME + " in configuration file", Log.Severity.CriticalError);
                m_instance = new PermissionTable();
                return m_instance;
            }

            try
            {
                // XmlSerializer needs the public parameterless constructor below and a setter on
                // permissions to fill the table.
                XmlSerializer deserializer = new XmlSerializer(typeof(PermissionTable));
                TextReader textReader = new StreamReader(fileName);
                m_instance = (PermissionTable)deserializer.Deserialize(textReader);
                textReader.Close();
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error loading permission table ,file:" + fileName + " ,error:" + e.Message, Log.Severity.CriticalError);
            }

            return m_instance;
        }

        public bool HasPermission(int roll, Method methodId)
        {
            return true;
        }

        // XML file serialization
        [XmlElement("Permission")]
        public Permission[] permissions
        {
            get
            {
                // Hands out copies, so changing a returned Permission leaves the table unchanged.
                Permission[] arr = new Permission[m_permisions.Count];
                int i = 0;
                foreach (Permission p in m_permisions)
                {
                    Permission permission = new Permission(p.methodId, p.maxRollValue, p.methodName);
                    arr[i++] = permission;
                }

                return arr;
            }

            set
            {
                // A null array keeps the list already held.
                if (value == null)
                {
                    return;
                }

                Permission[] permissions = (Permission[])value;
                m_permisions = new List<Permission>();
                foreach (Permission p in permissions)
                {
                    m_permisions.Add(p);
                }
            }
         }

        private static PermissionTable m_instance = null;
        private List<Permission> m_permisions;

        public PermissionTable()
        {
        }


    }
}
