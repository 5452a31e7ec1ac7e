/*
 * Event data for one component's backup result. It carries the component name and whether the
 * backup succeeded, tags itself with the SetComponentBackupStatus type for the VssEventArgs base,
 * and ToString turns it into a log sentence.
 */
using System;


namespace RalraLin.BackupAgent.vss.Events
{
    public class ComponentBackupStatusArgs: VssEventArgs
    {
        private bool backupStatus;
        private string componentName;

        private ComponentBackupStatusArgs() :
            base(VssEventType.SetComponentBackupStatus)
        {
            // Throwing here means every instance has a name and status from the public
            // constructor.
            throw new NotImplementedException("SetComponentBackupStatusArgs: Cannot use default constructor");
        }

        public ComponentBackupStatusArgs(string name, bool status) : 
            base(VssEventType.SetComponentBackupStatus)
        {
            this.componentName = name;
            this.backupStatus = status;
        }

        public override string ToString()
        {
            // True gives "Component X backed up successfully", and false gives the unsuccessful
            // sentence.
            if (this.backupStatus)
                return string.Format("Component {0} backed up successfully", this.componentName);
            else
                return string.Format("Component {0} back up was unsuccessfull", this.componentName);
        }

        public bool BackupStatus
        {
            get { return backupStatus; }
        }

        public string ComponentName
        {
            get { return componentName;  }
        }
    }
}
