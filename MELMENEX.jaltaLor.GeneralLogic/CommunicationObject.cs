/*
 * Models a communication object of a channel's application and its links to group addresses. Its
 * name, type, position, visibility, flags and priority read and write straight through to the
 * wrapped product-database object. Links are made by dropping addresses, given as one Address, an
 * Address[] or an IDataObject holding Address[], once CanDrop has checked for duplicates, the
 * single-group rule and, for external addresses, the host's size check. Each added or removed link
 * saves the project's associations and then reports a change of the channel's device. An
 * Association's RemoveAssociation command goes back through its object's Remove.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MELMENEX.jaltaLor.PDBEnums;
using PD = MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// A communication object of a channel's application, with its flags, priority and the group
    /// addresses associated with it.
    /// </summary>
    public class CommunicationObject : Item
    {
        /// <summary>
        /// Also the Parent; Drop and Remove go from it through Channel to Device to name the device
        /// that changed.
        /// </summary>
        private readonly Application application;
        private readonly PD.CommunicationObject pdObject;
        /// <summary>
        /// Associations and Children hand out copies, so links are added and removed only through
        /// Drop and Remove.
        /// </summary>
        private readonly List<Association> associations = new List<Association>();

        public CommunicationObject(Application application, PD.CommunicationObject pdObject)
        {
            this.application = application;
            this.pdObject = pdObject;
            Parent = application;
        }

        public override string Name
        {
            get { return pdObject.Name; }
        }

        public override bool Exists
        {
            get { return pdObject.Exists; }
        }

        public override bool Visible
        {
            get { return pdObject.Visible; }
        }

        public Application Application
        {
            get { return application; }
        }

        /// <summary>
        /// The object's number in the device's object table.
        /// </summary>
        public uint Position
        {
            get { return pdObject.Position; }
        }

        internal PD.CommunicationObject PDObject
        {
            get { return pdObject; }
        }

        public ObjectType Type
        {
            get { return pdObject.Type; }
        }

        public bool CommunicationEnable
        {
            get { return pdObject.CommunicationEnable; }
            // The flag setters write into the product-database object; CanDrop reads these flags
            // at drop time, so the single-group rule follows their current values.
            set { pdObject.CommunicationEnable = value; }
        }

        public bool ReadEnable
        {
            get { return pdObject.ReadEnable; }
            set { pdObject.ReadEnable = value; }
        }

        public bool WriteEnable
        {
            get { return pdObject.WriteEnable; }
            set { pdObject.WriteEnable = value; }
        }

        public bool TransmitEnable
        {
            get { return pdObject.TransmitEnable; }
            set { pdObject.TransmitEnable = value; }
        }

        public bool ResponseUpdateEnable
        {
            get { return pdObject.ResponseUpdateEnable; }
            set { pdObject.ResponseUpdateEnable = value; }
        }

        public bool ReadOnInitEnable
        {
            get { return pdObject.ReadOnInitEnable; }
            set { pdObject.ReadOnInitEnable = value; }
        }

        /// <summary>
        /// The transmission priority, 0x00 to 0x03.
        /// </summary>
        public byte Priority
        {
            get { return pdObject.Priority; }
            set { pdObject.Priority = value; }
        }

        public Association[] Associations
        {
            get { return associations.ToArray(); }
        }

        /// <summary>
        /// An object that only sends (it neither takes writes nor updates from responses) sends to
        /// one group address and so may have only one.
        /// </summary>
        public static bool IsSingleGroupObject(bool communicationEnable, bool transmitEnable, bool responseUpdateEnable, bool writeEnable)
        {
            // Example: communication and transmit on, write and response update off gives true, so
            // at most one address; turning write on gives false and lifts the limit.
            return communicationEnable && transmitEnable && !responseUpdateEnable && !writeEnable;
        }

        public override Item[] Children()
        {
            return associations.ToArray();
        }

        public override bool CanDrag()
        {
            return true;
        }

        /// <summary>
        /// The addresses may be linked when none is linked yet and a single-group object ends up
        /// with no more than one.
        /// </summary>
        public override bool CanDrop(object data, DropAction dropAction)
        {
            Address[] addresses = GetAddresses(data);
            // GetAddresses gives null when the data is none of the three forms it knows.
            if (addresses == null || addresses.Length == 0)
                return false;
            foreach (Address address in addresses)
            {
                foreach (Association association in associations)
                {
                    // Links are compared by number and by internal or external kind, not by
                    // instance, so internal 5 and external 0/0/5 may both be linked.
                    if (association.Address.Number == address.Number && association.Address.IsInternal == address.IsInternal)
                        return false;
                }
            }
            // Example: a single-group object with one link refuses one more address (1 + 1 > 1);
            // with none it still refuses two dropped at once.
            if (IsSingleGroupObject(CommunicationEnable, TransmitEnable, ResponseUpdateEnable, WriteEnable)
                && associations.Count + addresses.Length > 1)
                return false;
            // the host refuses external addresses that its other devices use with another data type
            List<AddressItem> external = new List<AddressItem>();
            foreach (Address address in addresses)
            {
                if (!address.IsInternal)
                    external.Add(new AddressItem(address.Number, Type));
            }
            // Only external addresses go to the host, each paired with this object's type; with
            // internal ones alone the host is not asked.
            return external.Count == 0 || Project.HostApplication.CheckAddressSizes(external.ToArray(), false);
        }

        public override void Drop(object data, DropAction dropAction)
        {
            // Checking again means a drop that skipped CanDrop adds nothing.
            if (!CanDrop(data, dropAction))
                return;
            // One Association per address, in drop order; the save and the change event follow
            // once, after all are added.
            foreach (Address address in GetAddresses(data))
            {
                associations.Add(new Association(this, address));
            }
            Project.SaveAssociations();
            Project.DeviceChanged(application.Channel.Device, new ChangeEventDescription(this, ChangeEventSpecifier.Other));
        }

        internal void Remove(Association association)
        {
            associations.Remove(association);
            Project.SaveAssociations();
            // The event names the removed association with GroupAddressChanged, where Drop names
            // the object with Other.
            Project.DeviceChanged(application.Channel.Device, new ChangeEventDescription(association, ChangeEventSpecifier.GroupAddressChanged));
        }

        private static Address[] GetAddresses(object data)
        {
            // Drag-and-drop or clipboard data is asked for an Address[] by its type.
            if (data is IDataObject)
                return (Address[])((IDataObject)data).GetData(typeof(Address[]));
            if (data is Address)
                return new Address[] { (Address)data };
            return data as Address[];
        }

        protected override Command[] Commands
        {
            // The second command follows the host mode: DivertObject under ETS, DivertAction under
            // PowerProject.
            get { return new Command[] { Command.ObjectSettings, Project.IsETS ? Command.DivertObject : Command.DivertAction }; }
        }
    }

    /// <summary>
    /// The link of a communication object to a group address.
    /// </summary>
    public class Association : Item
    {
        private readonly CommunicationObject communicationObject;
        private readonly Address address;

        public Association(CommunicationObject communicationObject, Address address)
        {
            // With the object as parent, the link shows under it in the trees.
            Parent = communicationObject;
            this.communicationObject = communicationObject;
            this.address = address;
        }

        public override string Name
        {
            // Example: external number 0x0901 on three levels formats as 1/1/1, so the link reads
            // "1/1/1" and the address's name.
            get { return address.FormattedNumber + " " + address.Name; }
        }

        public CommunicationObject CommunicationObject
        {
            get { return communicationObject; }
        }

        public Address Address
        {
            get { return address; }
        }

        protected override Command[] Commands
        {
            get { return new Command[] { Command.ChangeGA, Command.RemoveAssociation, Command.ExpandAssociations }; }
        }

        public override void Execute(Command command)
        {
            // Of the listed commands only RemoveAssociation is acted on here.
            if (command == Command.RemoveAssociation)
                communicationObject.Remove(this);
        }
    }
}
