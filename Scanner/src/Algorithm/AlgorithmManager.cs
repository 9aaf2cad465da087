/*
 * Keeps one instance of each scan algorithm in an array indexed by the Algorithms enum and hands
 * out the one now selected. Callers set alogorithmNum to change mode and then read algorithm to
 * get the matching object. The selection starts at Typical.
 */
using Scanner.Hardware;

namespace Scanner.Algorithm
{
    //Gets the scanning algorithm and returns the correct
    public class AlgorithmManager
    {
        public enum Algorithms : int { Typical = 0, NewInstallation, NoScan, QuickNewInstallation };

        ScanAlgorithm[] m_algorithms;
        Algorithms m_current;

        //Constructor
        public AlgorithmManager()
        {
            m_algorithms = new ScanAlgorithm[6];
            m_algorithms[(int)Algorithms.Typical] = new TypicalScan();
            m_algorithms[(int)Algorithms.NewInstallation] = new NewInstallation();
            // NoScan has no algorithm object, so algorithm returns null while NoScan is selected
            // and callers must check for it.
            m_algorithms[(int)Algorithms.NoScan] = null;
            m_algorithms[(int)Algorithms.QuickNewInstallation] = new QuickNewInstallation();
            m_current = Algorithms.Typical;
        }

        //Property callsbacks
        public ScanAlgorithm algorithm
        {
            get
            {
                return (m_algorithms[(int)m_current]);
            }
        }

        public Algorithms alogorithmNum
        {
            get
            {
                return m_current;
            }
            set
            {
                m_current = value;
            }
        }
    }
}
