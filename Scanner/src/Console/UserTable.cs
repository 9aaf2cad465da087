/*
 * Holds the user list (name, password and roll byte) and maps it to and from an XML file whose
 * path comes from the configuration key for the user table. Load deserializes the file into a new
 * table and returns null when the key is missing or reading fails. Save writes the current list
 * back and returns false in the same two cases. The Users property is what XmlSerializer reads and
 * fills: its getter hands out copies and its setter replaces the internal list. GetUser looks up a
 * stored user by exact name.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Scanner.Util;

namespace Scanner.Console
{
    /// <summary>
    /// define a user
    /// </summary>
    public class User
    {
        [XmlAttribute("name")]
        public string name;

        [XmlAttribute("password")]
        public string password;

        [XmlAttribute("roll")]
        public byte roll;

        public User()
        {
        }
        public User(string name, string password, byte roll)
        {
            this.name = name;
            this.password = password;
            this.roll = roll;
        }

        /// <summary>
        /// Two users are equal when their names are equal; password and roll are ignored, and
        /// GetHashCode matches this by hashing the name alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            User other = (User)obj;
            return name.Equals(other.name);
        }

        public override int GetHashCode()
        {
            return name.GetHashCode();
        }
    }

    [XmlRoot("UserTable")]
    public class UserTable
    {
        private List<User> m_users;

        /// <summary>
        /// This constructor for serializer use only!
        /// </summary>
        private UserTable()
            : base()
        {
            m_users = new List<User>();
        }

        public static UserTable Load()
        {
            string filename;
            // Without a configured file name there is nothing to read, so the caller gets null, as
            // it does for a failed read.
            if (!Configuration.Instance.TryGetValue(
                Configuration.KEY_USER_TABLE_FILE_NAME,
                out filename))
            {
                return null;
            }

            UserTable userTable = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserTable));
                System.IO.TextReader reader = new System.IO.StreamReader(filename);
                userTable = (UserTable)serializer.Deserialize(reader);
                reader.Close();
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine(
                    ("Error loading user table ,file:" + filename + " ,error:" + ex.Message),
                Scanner.Console.Log.Severity.CriticalError);
            }

            return userTable;
        }

        public bool Save()
        {
            string filename;
            if (!Configuration.Instance.TryGetValue(
                Configuration.KEY_USER_TABLE_FILE_NAME,
                out filename))
            {
                return false;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserTable));
                // StreamWriter creates the file or replaces its whole content with the current
                // list.
                System.IO.TextWriter writer = new System.IO.StreamWriter(filename);
                serializer.Serialize(writer, this);
                writer.Close();
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine(
                    ("Error saving user table  file:" + filename + " error:" + ex.Message),
                    Log.Severity.CriticalError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each user is written as a repeated User element directly under UserTable, with name,
        /// password and roll as attributes.
        /// </summary>
        [XmlElement("User")]
        public User[] Users
        {
            get
            {
                User[] users = new User[m_users.Count];
                int index = 0;
                foreach (User user in m_users)
                {
                    // Copies are returned, so changing an element of the array does not change the
                    // stored users.
                    users[index++] = new User(user.name, user.password, user.roll);
                }
                return users;
            }
            set
            {
                // A null value leaves the current list as it is.
                if (value == null)
                {
                    return;
                }
                User[] users = (User[])value;
                // The new list holds the given User objects themselves, not copies, and keeps
                // every entry even when names repeat.
                m_users = new List<User>();
                foreach (User user in users)
                {
                    m_users.Add(user);
                }
            }
        }

        public User GetUser(string name)
        {
            // The match is case-sensitive. With duplicate names the first one in list order wins,
            // and the stored object itself is returned, so changes to it affect the table.
            foreach (User user in m_users)
            {
                if (user.name.Equals(name))
                {
                    return user;
                }
            }
            return null;
        }
    }
}
