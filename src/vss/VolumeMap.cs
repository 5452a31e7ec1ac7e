/*
 * A plain mutable record that links a volume name to its shadow path and snapshot GUID. The
 * setters store values without any checks.
 */
using System;

namespace RalraLin.BackupAgent.vss
{
    internal class VolumeMap
    {
        private string name;
        private string shadowPath;
        private Guid snapshotId;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ShadowPath
        {
            get { return shadowPath; }
            set { shadowPath = value; }
        }

        public Guid SnapshotId
        {
            get { return snapshotId; }
            set { snapshotId = value; }
        }
    }
}
