/*
 * Holds an install stage and the time that stage last changed, each read and written under its own
 * lock so threads can share one instance. Setting InstallStage does not update TimeStageChanged,
 * so callers set both. Init resets the stage to FreeToInstall and the time to the current local
 * time.
 */
namespace Scanner.Util
{
    using System;
    
    public class InstallStatus
    {
       /// <summary>
       /// With two separate locks, the stage and its time are not updated together, so a reader
       /// taking both may see one new value and one old value.
       /// </summary>
       private object _installStageLock = new object();
        private object _timeStageChangedLock = new object();

        private InstallStage _installStage;
        private DateTime _timeStageChanged;

        public InstallStage InstallStage
        {
            get
            {
                lock (_installStageLock)
                {
                    return _installStage;
                }
            }
            set
            {
                lock (_installStageLock)
                {
                    _installStage = value;
                }
            }
        }

        // The time when the InstallStage last changed.
        public DateTime TimeStageChanged
        {
            get
            {
                lock (_timeStageChangedLock)
                {
                    return _timeStageChanged;
                }
            }
            set
            {
                lock (_timeStageChangedLock)
                {
                    _timeStageChanged = value;
                }
            }
        }

        /// <summary>
        /// Construct the InstallStatus with the default values.
        /// </summary>
        public InstallStatus ()
        {
            Init();
        }

        public void Init ()
        {
            _installStage = InstallStage.FreeToInstall;
            _timeStageChanged = DateTime.Now;
        }
    }
}
