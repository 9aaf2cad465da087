/*
 * Represents a console login session for one user that expires after a fixed number of idle
 * minutes. The session gets a random non-negative id, which alone decides equality and hashing,
 * and expiry stays true once it has been detected.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Scanner
{
    namespace Console
    {
        public class Session
        {
            private User m_user;
            private Console m_console;
            internal DateTime m_lastAccessed;
            internal bool m_isExpaired;
            internal int m_experationTime;
            internal int m_id;

            public Session(Console console, User user, int experationTime)
            {
                m_console = console;
                m_user = user;
                m_experationTime = experationTime;
                m_lastAccessed = DateTime.Now;
                m_isExpaired = false;
                byte[] idBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(idBytes);
                }
                // Masking the sign bit keeps the id non-negative; random bytes that read as -5
                // give 2147483643.
                m_id = BitConverter.ToInt32(idBytes, 0) & int.MaxValue;
            }

            public bool IsExpaired()
            {
                if (m_isExpaired) return true;
                // Measured from m_lastAccessed, which only other code can refresh; with a
                // 30-minute limit, 31 idle minutes expire the session, and later calls return true
                // at once.
                if (DateTime.Now.Subtract(m_lastAccessed).TotalMinutes > m_experationTime)
                {
                    m_isExpaired = true;
                }

                return m_isExpaired;
            }

            public User user
            {
                get { return m_user; }
            }

            public Console console
            {
                get { return m_console; }
            }

            public int ID
            {
                get { return m_id; }
            }

            public override bool Equals(object obj)
            {
                // Two sessions are equal only when they are the same type and share an id,
                // whatever their users.
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                Session s = (Session)obj;
                return this.m_id == s.m_id;
            }

            public override int GetHashCode()
            {
                return this.m_id;
            }
        }        
    } 
}
