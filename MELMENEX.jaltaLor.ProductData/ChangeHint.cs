using System.Linq;

namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// Change event passed from DataProductPlugin to CodeModule.
    /// </summary>
    public struct ChangeHint
    {
        /// <summary>
        /// The numeric values are part of what the code module receives, so they should not be
        /// renumbered.
        /// </summary>
        public enum EventType
        {
            Complete = 0,               // Complete initialisation
            ChangedApplication = 1,     // Application changed to Arg1
            ChangedCommObject = 2,      // Commobject changed
            ChangedParameters = 3,      // Channel parameters changed
            ChangedPhysAddress = 4,     // Physical address changed
            ChangedRepeaterConfig = 5,  // Hop-count change
            ChangedGroupAddress = 6,    // Group-Address Arg1 changed to Arg2
            ChangedGroupSpeaker = 7,    // Group-Speaker Arg1 changed to Arg2
            AddedAssociation = 8,       // Added new group addresses
            DeletedAssociation = 9,     // Deleted a group address
            ChangedSendingAssoc = 10,   // Changed the sending flags of multiple group data
            ChangedRcpPartDevice = 11,  // Changed the part device id of RCP
        }

        public EventType Event;
        /// <summary>
        /// Meaning of the arguments depends on Event; unused ones are always 0.
        /// </summary>
        public int Arg1, Arg2, Arg3;

        /// <summary>
        /// Constructors are private, so hints are only created through the static factory methods.
        /// </summary>
        ChangeHint(EventType e, int a1, int a2, int a3)
        {
            this.Event = e;
            this.Arg1 = a1;
            this.Arg2 = a2;
            this.Arg3 = a3;
        }

        ChangeHint(EventType e, int a1, int a2)
        {
            this.Event = e;
            this.Arg1 = a1;
            this.Arg2 = a2;
            this.Arg3 = 0;
        }

        ChangeHint(EventType e, int a1)
        {
            this.Event = e;
            this.Arg1 = a1;
            this.Arg2 = 0;
            this.Arg3 = 0;
        }

        ChangeHint(EventType e)
        {
            this.Event = e;
            this.Arg1 = 0;
            this.Arg2 = 0;
            this.Arg3 = 0;
        }

        public static ChangeHint Complete()
        {
            return new ChangeHint(EventType.Complete);
        }

        public static ChangeHint ChangedPhysAddress()
        {
            return new ChangeHint(EventType.ChangedPhysAddress);
        }

        public static ChangeHint ChangedRepeaterConfig()
        {
            return new ChangeHint(EventType.ChangedRepeaterConfig);
        }

        public static ChangeHint ChangedGroupAddress(ushort oldAddress, ushort newAddress)
        {
            return new ChangeHint(EventType.ChangedGroupAddress, oldAddress, newAddress);
        }

        public static ChangeHint ChangedGroupSpeaker(ushort address, bool newGroupSpeaker)
        {
            // The flag is encoded as 1 for true and 0 for false in Arg2.
            return new ChangeHint(EventType.ChangedGroupSpeaker, address, newGroupSpeaker?1:0);
        }

        public static ChangeHint ChangedRcpPartDevice(int iDevice)
        {
            return new ChangeHint(EventType.ChangedRcpPartDevice, iDevice);
        }
    }
}
