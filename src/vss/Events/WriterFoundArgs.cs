/*
 * Event data raised when a VSS writer is found. It holds the writer's name and GUID under the
 * WriterFound event type, and ToString renders "Writer found: name, [guid]".
 */
using System;


namespace RalraLin.BackupAgent.vss.Events
{
    public class WriterFoundArgs: VssEventArgs
    {
        private Guid writerGuid;
        private string writerName;

        private WriterFoundArgs() :
            base(VssEventType.WriterFound)
        {
            // Throwing here means every instance has a name and GUID from the public constructor.
            throw new NotImplementedException("WriterFoundArgs: Cannot use default constructor");
        }

        public WriterFoundArgs(string name, Guid guid) : 
            base(VssEventType.WriterFound)
        {
            this.writerName = name;
            this.writerGuid = guid;
        }

        public override string ToString()
        {
            return string.Format("Writer found: {0}, [{1}]", this.writerName, this.writerGuid.ToString());
        }

        public Guid WriterGuid
        {
            get { return writerGuid;  }
        }

        public string WriterName
        {
            get { return writerName; }
        }

    }
}
