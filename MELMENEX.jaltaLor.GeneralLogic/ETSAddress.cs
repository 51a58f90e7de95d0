using System;
using System.Collections.Generic;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// A main group, middle group or sub group (a group address) of an ETS host, whose children
    /// come from the host. The root stands for all main groups.
    /// </summary>
    public class ETSAddress : AddressBase
    {
        private readonly ETSGroupLevel groupLevel;
        private ETSAddress[] subAddresses;

        /// <summary>
        /// The root of the ETS address tree.
        /// </summary>
        public ETSAddress()
        {
            groupLevel = ETSGroupLevel.Main;
            IsRoot = true;
        }

        public ETSAddress(ETSGroupLevel groupLevel, ushort number, string name)
        {
            this.groupLevel = groupLevel;
            Number = number;
            if (name != null)
                SetName(name);
        }

        public ETSGroupLevel GroupLevel
        {
            get { return groupLevel; }
        }

        private static IETS Host
        {
            get { return (IETS)Project.HostApplication; }
        }

        /// <summary>
        /// The level of this address's children: main groups under the root, then middle groups
        /// (three levels), then sub groups.
        /// </summary>
        private ETSGroupLevel ChildLevel
        {
            get
            {
                if (IsRoot)
                    return ETSGroupLevel.Main;
                if (groupLevel == ETSGroupLevel.Main && Project.AddressLevel == Address.Level.ThreeLevel)
                    return ETSGroupLevel.Middle;
                return ETSGroupLevel.Sub;
            }
        }

        private ushort MainNumber
        {
            get
            {
                ETSAddress level = this;
                while (level != null && !level.IsRoot && level.groupLevel != ETSGroupLevel.Main)
                {
                    level = level.Parent as ETSAddress;
                }
                return level == null || level.IsRoot ? (ushort)0 : level.Number;
            }
        }

        /// <summary>
        /// The children, read from the host when first asked for.
        /// </summary>
        public ETSAddress[] SubAddresses
        {
            get
            {
                if (subAddresses == null)
                {
                    if (!IsRoot && groupLevel == ETSGroupLevel.Sub)
                        return new ETSAddress[0];
                    ushort main = IsRoot ? (ushort)0 : MainNumber;
                    ushort middle = !IsRoot && groupLevel == ETSGroupLevel.Middle ? Number : (ushort)0;
                    subAddresses = Host.GetETSAddresses(ChildLevel, main, middle);
                    foreach (ETSAddress address in subAddresses)
                    {
                        address.Parent = this;
                    }
                }
                return subAddresses;
            }
        }

        public override bool HasChildren
        {
            get { return IsRoot || groupLevel != ETSGroupLevel.Sub; }
        }

        private static ushort MaxNumber(ETSGroupLevel level)
        {
            switch (level)
            {
                case ETSGroupLevel.Main: return 15;
                case ETSGroupLevel.Middle: return 7;
                default: return (ushort)(Project.AddressLevel == Address.Level.TwoLevel ? 2047 : 255);
            }
        }

        /// <summary>
        /// A number within the level's range that no sibling holds; the group address 0/0/0 is not one.
        /// </summary>
        public override bool IsValid(ushort number)
        {
            if (IsRoot || number > MaxNumber(groupLevel))
                return false;
            ETSAddress parent = Parent as ETSAddress;
            if (parent != null)
            {
                foreach (ETSAddress sibling in parent.SubAddresses)
                {
                    if (sibling != this && sibling.Number == number)
                        return false;
                }
            }
            if (groupLevel == ETSGroupLevel.Sub && number == 0)
            {
                ushort keep = Number;
                Number = 0;
                bool zero = Address.GetNumber(this) == 0;
                Number = keep;
                return !zero;
            }
            return true;
        }

        public override string GetFormatedNumber(ushort number)
        {
            if (IsRoot)
                return string.Empty;
            switch (groupLevel)
            {
                case ETSGroupLevel.Main: return number.ToString();
                case ETSGroupLevel.Middle: return string.Format("{0}/{1}", MainNumber, number);
                default:
                    ushort keep = Number;
                    Number = number;
                    string formatted = FormatGroupAddress(Address.GetNumber(this));
                    Number = keep;
                    return formatted;
            }
        }

        public override string Name
        {
            get { return IsRoot ? Strings.GetString("ETSRoot") : base.Name; }
        }

        public override int ImageIndex
        {
            get { return IsRoot ? 5 : groupLevel == ETSGroupLevel.Main ? 2 : groupLevel == ETSGroupLevel.Middle ? 3 : 4; }
        }

        protected internal override Address LinkAddress
        {
            get { return !IsRoot && groupLevel == ETSGroupLevel.Sub ? new Address(this) : null; }
        }

        protected override Command[] Commands
        {
            get
            {
                if (IsRoot)
                    return new Command[] { Command.Add, Command.UpdateAfterSort, Command.SearchEnabled };
                return new Command[] { Command.Add, Command.Modify, Command.Delete, Command.UpdateAfterSort, Command.Favourites, Command.SearchEnabled };
            }
        }

        protected override AddressBase NewAddress()
        {
            ETSAddress parent = IsRoot || groupLevel != ETSGroupLevel.Sub ? this : (ETSAddress)Parent;
            return parent.CreateNewChildAddress(0, string.Empty, false);
        }

        /// <summary>
        /// A new child address, not yet saved, at the first number from the one given that no
        /// child holds.
        /// </summary>
        public ETSAddress CreateNewChildAddress(int number, string name, bool acceptName)
        {
            ETSAddress address = new ETSAddress(ChildLevel, FreeNumber(number), acceptName && !string.IsNullOrEmpty(name) ? name : null)
            {
                Parent = this,
                IsNew = true
            };
            return address;
        }

        private ushort FreeNumber(int from)
        {
            ETSGroupLevel level = ChildLevel;
            List<ushort> taken = new List<ushort>();
            foreach (ETSAddress child in SubAddresses)
            {
                taken.Add(child.Number);
            }
            int first = level == ETSGroupLevel.Sub && Address.GetNumber(this) == 0 ? Math.Max(1, from) : from;
            for (int number = first; number <= MaxNumber(level); number++)
            {
                if (!taken.Contains((ushort)number))
                    return (ushort)number;
            }
            return (ushort)first;
        }

        /// <summary>
        /// Saves count new child addresses to the host, from the given number on at free numbers;
        /// with acceptName they are named defaultName.
        /// </summary>
        public void AddMoreAddresses(int count, int number, string defaultName, bool acceptName)
        {
            List<ETSAddress> added = new List<ETSAddress>();
            List<ETSAddress> children = new List<ETSAddress>(SubAddresses);
            int next = number;
            for (int i = 0; i < count; i++)
            {
                // no free number is left when the one found is taken
                ETSAddress address = CreateNewChildAddress(next, defaultName, acceptName || i == 0);
                bool taken = false;
                foreach (ETSAddress child in children)
                {
                    if (child.Number == address.Number)
                        taken = true;
                }
                if (taken)
                    break;
                children.Add(address);
                subAddresses = children.ToArray();
                added.Add(address);
                next = address.Number + 1;
            }
            Host.SaveETSAddresses(added.ToArray());
            subAddresses = null;
            Project.GroupAddressChanged(this, Number);
        }

        /// <summary>
        /// The sub group of that group address among this address's groups, or null.
        /// </summary>
        internal ETSAddress Find(ushort number)
        {
            foreach (ETSAddress child in SubAddresses)
            {
                ETSAddress found = child.groupLevel == ETSGroupLevel.Sub ? (Address.GetNumber(child) == number ? child : null) : child.Find(number);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override void Save()
        {
            Host.SaveETSAddresses(new ETSAddress[] { this });
        }

        /// <summary>
        /// Modify: the changed address is saved. Delete: an address added in this session is
        /// removed from the host.
        /// </summary>
        public override void Execute(Command command)
        {
            if (command == Command.Modify && !IsRoot)
            {
                ((ETSAddress)Parent).subAddresses = null;
                Project.GroupAddressChanged(this, Address.GetNumber(this));
            }
            else if (command == Command.Delete && IsNew)
            {
                Host.DeleteETSAddresses(new ETSAddress[] { this });
                ((ETSAddress)Parent).subAddresses = null;
                Project.GroupAddressDeleted(this);
            }
        }
    }
}
