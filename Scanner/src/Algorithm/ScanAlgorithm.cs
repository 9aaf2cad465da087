/*
 * Abstract scan strategy: subclasses supply the cycle and panel-skip rule; Sleep blocks the
 * calling thread for MSec milliseconds.
 */
using System.Threading;
using Scanner.Algorithm;

namespace Scanner.Algorithm
{
	public abstract class ScanAlgorithm
	{
		private int mSec;

		public abstract void ScanCycle(ScannerProxy scanner);
		public abstract bool SkipPanelScan(Panel panel);

		public void Sleep()
		{
			Thread.Sleep(mSec);
		}

		public int MSec
		{
			get { return mSec; }
			set { mSec = value; }
		}
	}
}
