using System;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// The levels of the ETS address tree. A group address is a sub group: the names that the
    /// views use for it share its value, and so do the names for main and middle groups.
    /// </summary>
    public enum ETSGroupLevel
    {
        Main = 0,
        MainGroup = 0,
        Middle = 1,
        MediumGroup = 1,
        Sub = 2,
        SingleFan = 2,
        MainAndMiddle = 2,
        Group = 2
    }

    /// <summary>
    /// A group address, or a group of them: its number, its name (a default one until it is
    /// named), and the communication objects dropped on it.
    /// </summary>
    public abstract class AddressBase : Item
    {
        private string name;
        private Project project;
        private ushort number;

        public virtual ushort Number
        {
            get { return number; }
            set { number = value; }
        }

        /// <summary>
        /// The root of an address tree.
        /// </summary>
        public bool IsRoot { get; protected set; }

        public virtual bool IsInternal
        {
            get { return false; }
        }

        public bool HasDefaultName
        {
            get { return name == null; }
        }

        public virtual string DefaultName
        {
            get { return string.Format(Strings.GetString("DefaultAddressName"), FormattedNumber); }
        }

        public override string Name
        {
            get { return name == null ? DefaultName : name; }
        }

        public void SetName(string name)
        {
            this.name = name;
        }

        public bool IsFavourite { get; set; }

        /// <summary>
        /// The project of the address: set for a tree's root, else that of its parents.
        /// </summary>
        public new Project Project
        {
            get { return project != null ? project : Parent is AddressBase ? ((AddressBase)Parent).Project : base.Project; }
            set { project = value; }
        }

        /// <summary>
        /// Whether the address may take the number (at its level).
        /// </summary>
        public abstract bool IsValid(ushort number);

        public abstract string GetFormatedNumber(ushort number);

        public string FormattedNumber
        {
            get { return GetFormatedNumber(Number); }
        }

        /// <summary>
        /// The address by which communication objects link to this one, or null for a group of addresses.
        /// </summary>
        protected internal abstract Address LinkAddress { get; }

        /// <summary>
        /// Hands the address to the host that keeps it; addresses of the device are kept by the project.
        /// </summary>
        internal virtual void Save()
        {
        }

        public override bool CanDrop(object data, DropAction dropAction)
        {
            CommunicationObject communicationObject = data as CommunicationObject;
            Address address = LinkAddress;
            return communicationObject != null && address != null && communicationObject.CanDrop(address, dropAction);
        }

        public override void Drop(object data, DropAction dropAction)
        {
            if (CanDrop(data, dropAction))
                ((CommunicationObject)data).Drop(LinkAddress, dropAction);
        }

        /// <summary>
        /// "Add" commands act on a new address made for them: a child of a group, else a sibling.
        /// </summary>
        protected override Item CommandItem(Command command)
        {
            if (command == Command.Add)
                return NewAddress();
            return this;
        }

        /// <summary>
        /// The new, not yet saved address that an "Add" command fills in.
        /// </summary>
        protected abstract AddressBase NewAddress();

        /// <summary>
        /// The number before the name, as the address trees show it.
        /// </summary>
        public override string ToString()
        {
            return IsRoot ? Name : FormattedNumber + " " + Name;
        }

        /// <summary>
        /// Formats a group address number by the project's address level: main/middle/sub or main/sub.
        /// </summary>
        public static string FormatGroupAddress(ushort number)
        {
            if (Project.AddressLevel == Address.Level.TwoLevel)
                return string.Format("{0}/{1}", number >> 11, number & 0x7FF);
            return string.Format("{0}/{1}/{2}", number >> 11, (number >> 8) & 0x7, number & 0xFF);
        }
    }
}
