using System;
using System.Collections.Generic;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// A push-button address of a PowerProject host: a group address with its data type, filed
    /// under a room and a function. The root stands for all of them.
    /// </summary>
    public class PPAddress : AddressBase
    {
        /// <summary>
        /// The root of the PowerProject address tree.
        /// </summary>
        public PPAddress()
        {
            IsRoot = true;
        }

        public PPAddress(ushort number, string name, Room room, PPFunction function, ObjectType objectType)
        {
            Number = number;
            if (name != null)
                SetName(name);
            Room = room;
            Function = function;
            ObjectType = objectType;
        }

        public Room Room { get; set; }
        public PPFunction Function { get; set; }
        public ObjectType ObjectType { get; set; }

        private static IPowerProject Host
        {
            get { return (IPowerProject)Project.HostApplication; }
        }

        /// <summary>
        /// The number of push-button addresses the host holds.
        /// </summary>
        public static int AddressesCount
        {
            get { return Host.GetAllPowerProjectAddresses().Length; }
        }

        public int AssociationsCount
        {
            get { return Project.Associations.Get(Number, false).Length; }
        }

        /// <summary>
        /// Reads a formatted group address; a malformed one gives 0.
        /// </summary>
        public static ushort GetNumber(string text)
        {
            string[] parts = text.Split('/');
            int main, middle, sub;
            if (Project.AddressLevel == Address.Level.TwoLevel)
            {
                if (parts.Length != 2 || !int.TryParse(parts[0], out main) || !int.TryParse(parts[1], out sub)
                    || main < 0 || main > 15 || sub < 0 || sub > 2047)
                    return 0;
                return (ushort)(main << 11 | sub);
            }
            if (parts.Length != 3 || !int.TryParse(parts[0], out main) || !int.TryParse(parts[1], out middle) || !int.TryParse(parts[2], out sub)
                || main < 0 || main > 15 || middle < 0 || middle > 7 || sub < 0 || sub > 255)
                return 0;
            return (ushort)(main << 11 | middle << 8 | sub);
        }

        /// <summary>
        /// A group address other than 0 that no other push-button address holds; the host hands out
        /// copies, so an address with this one's number is this one.
        /// </summary>
        public override bool IsValid(ushort number)
        {
            if (IsRoot || number == 0)
                return false;
            foreach (PPAddress address in Host.GetAllPowerProjectAddresses())
            {
                if (address.Number != Number && address.Number == number)
                    return false;
            }
            return true;
        }

        public override string GetFormatedNumber(ushort number)
        {
            return IsRoot ? string.Empty : FormatGroupAddress(number);
        }

        public override string Name
        {
            get { return IsRoot ? Strings.GetString("PPRoot") : base.Name; }
        }

        public override int ImageIndex
        {
            get { return IsRoot ? 5 : 1; }
        }

        /// <summary>
        /// The first group address from the one given that no push-button address holds.
        /// </summary>
        public static bool GetNextFreeGroupAddress(Project project, int from, ref ushort number)
        {
            List<ushort> taken = new List<ushort>();
            foreach (PPAddress address in Host.GetAllPowerProjectAddresses())
            {
                taken.Add(address.Number);
            }
            for (int candidate = Math.Max(1, from); candidate <= ushort.MaxValue; candidate++)
            {
                if (!taken.Contains((ushort)candidate))
                {
                    number = (ushort)candidate;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A new address, not yet saved, filed under the parent given (a room or a function, which
        /// may itself lie under the other kind).
        /// </summary>
        public static PPAddress CreateTemplateAddress(Project project, Item parent, ushort number)
        {
            PPAddress address = new PPAddress(number, null, null, null, default(ObjectType)) { Parent = parent, IsNew = true };
            address.Project = project;
            for (Item item = parent; item != null; item = item.Parent)
            {
                if (item is Room && address.Room == null)
                    address.Room = (Room)item;
                if (item is PPFunction && address.Function == null)
                    address.Function = (PPFunction)item;
            }
            if (address.Room == null && project.Rooms.Length > 0)
                address.Room = project.Rooms[0];
            if (address.Function == null && project.Functions.Length > 0)
                address.Function = project.Functions[0];
            return address;
        }

        /// <summary>
        /// Files the address under another room or function and saves it.
        /// </summary>
        public void Move(Item oldParent, Item newParent)
        {
            if (Parent == oldParent)
                Parent = newParent;
            Save();
        }

        protected internal override Address LinkAddress
        {
            get { return IsRoot ? null : new Address(this); }
        }

        protected override Command[] Commands
        {
            get
            {
                if (IsRoot)
                    return new Command[] { Command.UpdateAfterSort, Command.SearchEnabled };
                return new Command[] { Command.Add, Command.Modify, Command.Delete, Command.UpdateAfterSort, Command.Favourites, Command.SearchEnabled };
            }
        }

        protected override AddressBase NewAddress()
        {
            ushort number = 0;
            GetNextFreeGroupAddress(Project, 1, ref number);
            return CreateTemplateAddress(Project, IsRoot ? null : Parent, number);
        }

        internal override void Save()
        {
            Host.SavePowerProjectAddresses(new PPAddress[] { this });
        }

        /// <summary>
        /// Modify: the changed address is saved. Delete: an address added in this session is
        /// removed from the host.
        /// </summary>
        public override void Execute(Command command)
        {
            if (command == Command.Modify && !IsRoot)
            {
                Project.GroupAddressChanged(this, Number);
            }
            else if (command == Command.Delete && IsNew)
            {
                Host.DeletePowerProjectAddresses(new PPAddress[] { this });
                Project.GroupAddressDeleted(this);
            }
        }

        /// <summary>
        /// Saves count addresses of the type given under the parent, from the number on at free
        /// numbers; with acceptName they are named defaultName. The other filing (function or
        /// room) is given.
        /// </summary>
        internal static void AddMoreAddresses(Item parent, int count, ushort number, string defaultName, bool acceptName,
            ObjectType objectType, Room room, PPFunction function)
        {
            Project project = parent.Project;
            List<PPAddress> added = new List<PPAddress>();
            ushort next = number;
            for (int i = 0; i < count && GetNextFreeGroupAddress(project, next, ref next); i++)
            {
                PPAddress address = new PPAddress(next, (acceptName || i == 0) && !string.IsNullOrEmpty(defaultName) ? defaultName : null, room, function, objectType)
                {
                    Parent = parent,
                    IsNew = true
                };
                added.Add(address);
                address.Save();
                next++;
            }
            project.GroupAddressChanged(parent, number);
        }
    }

    /// <summary>
    /// A room or function of the host project, with the other kind and the push-button addresses
    /// filed under it; the other kind's items are read from the host when first asked for.
    /// </summary>
    public abstract class PPItem<TOther> : Item, ICloneable where TOther : Item
    {
        private readonly string name;
        private List<TOther> others;

        protected PPItem(string name)
        {
            this.name = name;
        }

        public override string Name
        {
            get { return name; }
        }

        protected static IPowerProject Host
        {
            get { return (IPowerProject)Project.HostApplication; }
        }

        protected abstract TOther[] ReadOthers();
        protected abstract AddressParent Filing { get; }

        protected TOther[] Others
        {
            get
            {
                if (others == null)
                {
                    others = new List<TOther>(ReadOthers());
                    foreach (TOther other in others)
                    {
                        other.Parent = this;
                    }
                }
                return others.ToArray();
            }
        }

        /// <summary>
        /// The item of the other kind filed under this one with the name given, or null.
        /// </summary>
        protected TOther FindOther(string name)
        {
            foreach (TOther other in Others)
            {
                if (other.Name == name)
                    return other;
            }
            return null;
        }

        protected void AddOther(TOther other)
        {
            Others.GetType();
            other.Parent = this;
            others.Add(other);
        }

        public PPAddress[] Addresses
        {
            get
            {
                PPAddress[] addresses = Host.GetAddresses(Filing, ID, Parent == null ? Guid.Empty : Parent.ID);
                foreach (PPAddress address in addresses)
                {
                    address.Parent = this;
                }
                return addresses;
            }
        }

        public override bool HasChildren
        {
            get { return true; }
        }

        public abstract object Clone();

        protected override Command[] Commands
        {
            get { return new Command[] { Command.Add, Command.UpdateAfterSort, Command.SearchEnabled }; }
        }

        protected override Item CommandItem(Command command)
        {
            if (command != Command.Add)
                return this;
            ushort number = 0;
            PPAddress.GetNextFreeGroupAddress(Project, 1, ref number);
            return PPAddress.CreateTemplateAddress(Project, this, number);
        }
    }

    /// <summary>
    /// A room of the host project: the functions and push-button addresses filed under it.
    /// </summary>
    public class Room : PPItem<PPFunction>
    {
        public Room(string name) : base(name)
        {
        }

        protected override PPFunction[] ReadOthers()
        {
            return Host.GetFunctions(PPItemParent.Room, ID);
        }

        protected override AddressParent Filing
        {
            get { return AddressParent.Room; }
        }

        public PPFunction[] Functions
        {
            get { return Others; }
        }

        public PPFunction GetFunction(string functionName)
        {
            return FindOther(functionName);
        }

        public void AddFunction(PPFunction function)
        {
            AddOther(function);
        }

        public override object Clone()
        {
            return new Room(Name);
        }

        /// <summary>
        /// Adds the addresses filed under the function given and under the room that function is
        /// filed under: the room chosen in the dialog, or else this one.
        /// </summary>
        public void AddMoreAddresses(int count, ushort number, string defaultName, bool acceptName, ObjectType objectType, PPFunction function)
        {
            Room room = function != null && function.Parent is Room ? (Room)function.Parent : this;
            PPAddress.AddMoreAddresses(this, count, number, defaultName, acceptName, objectType, room, function);
        }
    }

    /// <summary>
    /// A function of the host project: the rooms and push-button addresses filed under it.
    /// </summary>
    public class PPFunction : PPItem<Room>
    {
        public PPFunction(string name) : base(name)
        {
        }

        protected override Room[] ReadOthers()
        {
            return Host.GetRooms(PPItemParent.Function, ID);
        }

        protected override AddressParent Filing
        {
            get { return AddressParent.Function; }
        }

        public Room[] Rooms
        {
            get { return Others; }
        }

        public Room GetRoom(string roomName)
        {
            return FindOther(roomName);
        }

        public void AddRoom(Room room)
        {
            AddOther(room);
        }

        public override object Clone()
        {
            return new PPFunction(Name);
        }

        /// <summary>
        /// Adds the addresses filed under the room given and under the function that room is
        /// filed under: the function chosen in the dialog, or else this one.
        /// </summary>
        public void AddMoreAddresses(int count, ushort number, string defaultName, bool acceptName, ObjectType objectType, Room room)
        {
            PPFunction function = room != null && room.Parent is PPFunction ? (PPFunction)room.Parent : this;
            PPAddress.AddMoreAddresses(this, count, number, defaultName, acceptName, objectType, room, function);
        }
    }
}
