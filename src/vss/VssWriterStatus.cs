/*
 * Holds one VSS writer's reported status from the AlphaVSS library: its name, class and instance
 * GUIDs, state and last error. All of these are set once by the constructor and exposed read-only.
 */
using System;
using Alphaleonis.Win32.Vss;

namespace RalraLin.BackupAgent.vss
{
    public class VssWriterStatus
    {
        /// <summary>
        /// The class ID identifies the kind of writer, and the instance ID identifies one running
        /// instance of it.
        /// </summary>
        private Guid classId;
        private VssError errorType;
        private Guid instanceId;
        private string writerName;
        private VssWriterState writerState;

        private VssWriterStatus()
        {
            // Throwing here means every instance carries all five values.
            throw new NotImplementedException("VssWriterStatus: Cannot use default constructor");
        }

        public VssWriterStatus(string name, Guid cId , Guid iid, 
            VssWriterState state , VssError error)
        {
            this.writerName = name;
            this.classId = cId;
            this.instanceId = iid;
            this.writerState = state;
            this.errorType = error;
        }
        
        public Guid ClassID
        {
            get { return classId; }
        }

        public VssError Error
        {
            get { return errorType; }
        }

        public Guid InstanceID
        {
            get { return instanceId; }
        }

        public string Name
        {
            get { return writerName; }
        }

        public VssWriterState State
        {
            get { return writerState; }
        }
        

    }
}
