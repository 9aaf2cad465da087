using System;
using Scanner.Console.Remote;

namespace Scanner.Console
{
    public class LogFileIterator
    {
        private String[] m_searchStrings;
        public String currentLine;
        public Int64 m_filePosition;
        private Boolean m_searchBySeverities;

        /// <summary>
        /// The default iterator matches the Info severity and every level up to Error.
        /// </summary>
        public LogFileIterator()
        {
            SetSearchSeverities(Log.Severity.Info);
        }

        /// <summary>
        /// Only this constructor searches by text, but next() only tests strings in severity mode,
        /// so here it returns no line.
        /// </summary>
        public LogFileIterator(String searchString)
        {
            m_searchStrings = new String[1];
            m_searchStrings[0] = searchString;
        }

        public LogFileIterator(Log.Severity minTSeverity)
        {
            SetSearchSeverities(minTSeverity);
        }

        private void SetSearchSeverities(Log.Severity minTSeverity)
        {
            Int32 i;

            // Assumes Error is the highest severity and that the names are numbered from zero; the
            // loop starts at 0, not at minTSeverity, so the count decides how many names are used.
            Int32 size = ((Int32)Log.Severity.Error - (Int32)minTSeverity) + 1;

            m_searchStrings = new String[size];

            for (i = 0; i < size; i++)
            {
                Object enumVal = Enum.ToObject(typeof(Log.Severity), i);
                m_searchStrings[i] = enumVal.ToString();
            }

            m_searchBySeverities = true;
        }

        public Boolean next()
        {
            try
            {
                Int32 resIndexOf = 0, i;
                while (true)
                {
                    // The file position is advanced by reference, so the iterator resumes where
                    // the last read stopped.
                    currentLine = Log.Instance.ReadLine(ref m_filePosition);
                    if (currentLine == null)
                    {
                        return false;
                    }
                    if (m_searchStrings == null)
                    {
                        return true;
                    }
                    if (m_searchBySeverities)
                    {
                        for (i = 0; i < m_searchStrings.Length; ++i)
                        {
                            resIndexOf = currentLine.IndexOf(m_searchStrings[i]);
                            // Since resIndexOf + Length equals Length only when resIndexOf is 0, a
                            // line matches only when it starts with the severity name.
                            if (resIndexOf >= 0 &&
                                m_searchStrings[i].Length == resIndexOf + m_searchStrings[i].Length)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any read error ends the iteration the same way as reaching the end of the file.
            return false;
        }
    }
}
