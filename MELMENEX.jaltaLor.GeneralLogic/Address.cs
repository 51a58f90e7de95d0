using System;
using System.Collections.Generic;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// A group address as communication objects link to it: an external one (main/middle/sub in
    /// one number) or an internal one of the device (0 to 16383). A root made with Address(bool)
    /// stands for all internal addresses, or for the favourites.
    /// </summary>
    public class Address : AddressBase
    {
        /// <summary>
        /// How the external addresses of a PowerProject host are filed. The views name the same
        /// filing differently: names of one filing share a value.
        /// </summary>
        public enum ViewType
        {
            // addresses under rooms
            RoomOnly = 0, Room = 0, FunctionFirst = 0,
            // addresses under functions under rooms
            RoomFunction = 1, RoomAndFunction = 1, RoomFirst = 1,
            // addresses under rooms under functions
            FunctionRoom = 2, FunctionAndRoom = 2, Telegram = 2,
            // addresses under functions
            FunctionOnly = 3, Function = 3, ProductType = 3,
            // addresses under rooms, searched
            SearchList = 4, Custom = 4, ObjectFirst = 4
        }

        /// <summary>
        /// The group address levels: main/middle/sub, or main/sub.
        /// </summary>
        public enum Level
        {
            ThreeLevel = 0,
            ThreeLevels = 0,
            TwoLevel = 1,
            TwoLevels = 1,
            LevelDevice = 1
        }

        public const ushort MaxInternalNumber = 16383;
        private readonly bool isInternal;

        /// <summary>
        /// The root of the internal addresses (true) or of the favourites (false).
        /// </summary>
        public Address(bool isInternal)
        {
            this.isInternal = isInternal;
            IsRoot = true;
        }

        private Address(ushort number, bool isInternal, Item parent)
        {
            Number = number;
            this.isInternal = isInternal;
            Parent = parent;
        }

        public Address(PPAddress address)
            : this(address.Number, false, address.Project)
        {
            if (!address.HasDefaultName)
                SetName(address.Name);
        }

        public Address(ETSAddress address)
            : this(GetNumber(address), false, address.Project)
        {
            if (!address.HasDefaultName)
                SetName(address.Name);
        }

        public override bool IsInternal
        {
            get { return isInternal; }
        }

        private static ushort SubGroupMask
        {
            get { return (ushort)(Project.AddressLevel == Level.TwoLevel ? 0x7FF : 0xFF); }
        }

        /// <summary>
        /// The sub group part of an external address.
        /// </summary>
        public ushort SubGroup
        {
            get { return (ushort)(Number & SubGroupMask); }
            set { Number = (ushort)((Number & ~SubGroupMask) | value); }
        }

        /// <summary>
        /// Internal: a number up to 16383 that no other internal address holds. External: a sub
        /// group of the address's main and middle group other than 0/0/0.
        /// </summary>
        public override bool IsValid(ushort number)
        {
            if (isInternal)
            {
                Project project = Project;
                return number <= MaxInternalNumber
                    && (project == null || !project.InternalAddresses.ContainsKey(number) || project.InternalAddresses[number] == this);
            }
            return number <= SubGroupMask && ((Number & ~SubGroupMask) | number) != 0;
        }

        public override string GetFormatedNumber(ushort number)
        {
            return isInternal ? number.ToString() : FormatGroupAddress(number);
        }

        public override string Name
        {
            get { return IsRoot ? Strings.GetString(isInternal ? "InternalRoot" : "FavouritesRoot") : base.Name; }
        }

        public override int ImageIndex
        {
            get { return isInternal ? 2 : 1; }
        }

        protected internal override Address LinkAddress
        {
            get { return IsRoot ? null : this; }
        }

        protected override Command[] Commands
        {
            get
            {
                if (!isInternal)
                    return IsRoot ? new Command[] { Command.Sort, Command.Find } : new Command[] { Command.Properties, Command.Delete, Command.Sort, Command.Find };
                return IsRoot ? new Command[] { Command.AddGA, Command.Sort, Command.Find }
                    : new Command[] { Command.AddGA, Command.Change, Command.Delete, Command.Sort, Command.Favourite, Command.Find };
            }
        }

        protected override AddressBase NewAddress()
        {
            return CreateNewChildAddress(string.Empty, false, 0);
        }

        /// <summary>
        /// A new internal address, not yet in the project, at the first free number from the one given.
        /// </summary>
        public Address CreateNewChildAddress(string name, bool acceptName, int number)
        {
            ushort free = (ushort)number;
            GetNextFreeGroupAddress(Project, number, ref free, true);
            Address address = new Address(free, true, Project) { IsNew = true };
            if (acceptName && !string.IsNullOrEmpty(name))
                address.SetName(name);
            return address;
        }

        /// <summary>
        /// Adds count internal addresses from the given number on (this one first, when it is not
        /// yet in the project), each at the next free number; with acceptName they get the
        /// default name given.
        /// </summary>
        public void AddMoreAddresses(int count, string defaultName, bool acceptName, int number)
        {
            Project project = Project;
            ushort next = (ushort)number;
            for (int i = 0; i < count; i++)
            {
                if (!GetNextFreeGroupAddress(project, next, ref next, true))
                    break;
                Address address = (i == 0 && !IsRoot && !project.InternalAddresses.ContainsValue(this)) ? this : new Address(next, true, project);
                address.Number = next;
                address.IsNew = true;
                if (acceptName && !string.IsNullOrEmpty(defaultName) && (address != this || HasDefaultName))
                    address.SetName(defaultName);
                project.InternalAddresses.Add(next, address);
            }
            project.GroupAddressChanged(this, number);
        }

        /// <summary>
        /// The first number from the given one that no internal address (or, for false, no
        /// external address of the host) holds.
        /// </summary>
        public static bool GetNextFreeGroupAddress(Project project, int from, ref ushort number, bool isInternal)
        {
            for (int candidate = Math.Max(from, isInternal ? 0 : 1); candidate <= (isInternal ? MaxInternalNumber : ushort.MaxValue); candidate++)
            {
                bool taken = isInternal ? project.InternalAddresses.ContainsKey((ushort)candidate) : project.IsExternalNumberTaken((ushort)candidate);
                if (!taken)
                {
                    number = (ushort)candidate;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The group address of an ETS sub group: its main, middle and sub numbers in one.
        /// </summary>
        public static ushort GetNumber(ETSAddress address)
        {
            int number = 0;
            for (ETSAddress level = address; level != null && !level.IsRoot; level = level.Parent as ETSAddress)
            {
                switch (level.GroupLevel)
                {
                    case ETSGroupLevel.Main: number |= level.Number << 11; break;
                    case ETSGroupLevel.Middle: number |= level.Number << 8; break;
                    default: number |= level.Number; break;
                }
            }
            return (ushort)number;
        }

        public static ushort GetMainGroup(ushort number)
        {
            return (ushort)(number >> 11);
        }

        public static ushort GetMiddleGroup(ushort number)
        {
            return (ushort)((number >> 8) & 0x7);
        }

        public override void Execute(Command command)
        {
            Project project = Project;
            if (command == Command.Delete && !IsRoot && isInternal && project.InternalAddresses.Remove(Number))
            {
                project.GroupAddressDeleted(this);
            }
            else if (command == Command.Modify && !IsRoot)
            {
                // an internal address is filed under its number: the entry follows a new one
                int oldNumber = Number;
                foreach (KeyValuePair<ushort, Address> entry in project.InternalAddresses)
                {
                    if (entry.Value == this)
                        oldNumber = entry.Key;
                }
                if (isInternal && project.InternalAddresses.Remove((ushort)oldNumber))
                    project.InternalAddresses.Add(Number, this);
                project.GroupAddressChanged(this, oldNumber);
            }
        }

        /// <summary>
        /// A group address of an ETS host renamed through a link: the host's sub group takes the name.
        /// </summary>
        internal override void Save()
        {
            if (isInternal || !Project.IsETS)
                return;
            ETSAddress subGroup = new ETSAddress { Project = Project }.Find(Number);
            if (subGroup != null)
            {
                subGroup.SetName(HasDefaultName ? null : Name);
                subGroup.Save();
            }
        }

        /// <summary>
        /// Addresses are equal when both are internal or both external, with one number.
        /// </summary>
        public override bool Equals(object obj)
        {
            Address other = obj as Address;
            return other != null && !IsRoot && !other.IsRoot && other.isInternal == isInternal && other.Number == Number;
        }

        public override int GetHashCode()
        {
            return Number ^ (isInternal ? 0x10000 : 0);
        }
    }
}
