/*
 * Reads the log one line at a time through Log.Instance.ReadLine and keeps the read position in
 * m_filePosition, so each next call resumes where the last one stopped. The filter is chosen at
 * construction. It is either one regular expression or a set of severity names from a minimum
 * level up to Error, matched by the first letter at the start of a line. next skips lines that
 * fail the filter and leaves the match in currentLine. It returns false at the end of the log or
 * when an exception is caught.
 */
using System;
using System.Text.RegularExpressions;
using Scanner.Console.Remote;

namespace Scanner.Console
{
    public class LogFileIterator
    {
        private String[] m_searchStrings;
        public String currentLine;
        public Int64 m_filePosition;
        private Boolean m_searchBySeverities;

        public LogFileIterator()
        {
            // The default filter admits Info and every severity above it, up to Error.
            SetSearchSeverities(Log.Severity.Info);
        }

        /// <summary>
        /// Searches by text: the lines that match the regular expression.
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

            // The severities from minTSeverity up to Error.
            Int32 size = ((Int32)Log.Severity.Error - (Int32)minTSeverity) + 1;

            // For example, a minimum two below Error gives size 2 + 1 = 3, and the loop fills
            // three names. A minimum above Error gives size 0 or less: 0 matches no line, and a
            // negative size makes this allocation throw.
            m_searchStrings = new String[size];

            for (i = 0; i < size; i++)
            {
                Object enumVal = Enum.ToObject(typeof(Log.Severity), (Int32)minTSeverity + i);
                // The enum member's name is stored, but only its first letter is used when
                // matching.
                m_searchStrings[i] = enumVal.ToString();
            }

            m_searchBySeverities = true;
        }

        public Boolean next()
        {
            try
            {
                Int32 i;
                while (true)
                {
                    // ReadLine moves m_filePosition forward through the ref argument; a null line
                    // marks the end of the log.
                    currentLine = Log.Instance.ReadLine(ref m_filePosition);
                    if (currentLine == null)
                    {
                        return false;
                    }
                    if (m_searchStrings == null)
                    {
                        return true;
                    }
                    // Severity filtering compares line prefixes only; otherwise the single stored
                    // pattern is matched anywhere in the line with Regex.IsMatch.
                    if (m_searchBySeverities)
                    {
                        // A log line starts with the first letter of its severity and two spaces.
                        for (i = 0; i < m_searchStrings.Length; ++i)
                        {
                            if (currentLine.StartsWith(m_searchStrings[i].Substring(0, 1) + "  "))
                            {
                                return true;
                            }
                        }
                    }
                    else if (Regex.IsMatch(currentLine, m_searchStrings[0]))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // This is reached only when an exception was swallowed, for example an invalid
            // pattern, so the caller sees it the same as the end of the log.
            return false;
        }
    }
}
