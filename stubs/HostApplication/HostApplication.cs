// Stand-in for the hosting engineering program behind HostApplication (not to be had here): it
// keeps the host project in memory, loaded from a data file (HostProject.xml beside it), answers
// from that data and from what was saved, for an ETS or a PowerProject wrapper alike. It keeps its own copies of
// the addresses: it hands out copies and takes over only what the program saves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;

public class HostApplication
{
    private readonly List<ETSAddress> etsAddresses = new List<ETSAddress>();
    private readonly List<Room> rooms = new List<Room>();
    private readonly List<PPFunction> functions = new List<PPFunction>();
    private readonly Dictionary<Guid, Item> filing = new Dictionary<Guid, Item>();
    private readonly Dictionary<Guid, Item> handedOut = new Dictionary<Guid, Item>();
    private readonly List<PPAddress> ppAddresses = new List<PPAddress>();
    private readonly List<ushort> otherDevices = new List<ushort>();
    private readonly List<AssociationFlags> associationFlags = new List<AssociationFlags>();
    private readonly Dictionary<ushort, ObjectType> addressTypes = new Dictionary<ushort, ObjectType>();
    private readonly Dictionary<string, string[]> roomFunctions = new Dictionary<string, string[]>();
    private readonly Dictionary<string, string[]> functionRooms = new Dictionary<string, string[]>();

    /// <summary>
    /// Loads the host project from the data file.
    /// </summary>
    public HostApplication(string dataFile)
    {
        XmlDocument document = new XmlDocument();
        document.Load(dataFile);
        XmlElement root = document.DocumentElement;
        AddressLevel = root.GetAttribute("addressLevels") == "2" ? Address.Level.TwoLevel : Address.Level.ThreeLevel;
        XmlElement device = (XmlElement)root.SelectSingleNode("device");
        OuterDevice = new OuterDevice(ParsePhysicalAddress(device.GetAttribute("physicalAddress")), device.GetAttribute("room"),
            device.GetAttribute("installationPlace"), (Address.ViewType)Enum.Parse(typeof(Address.ViewType), device.GetAttribute("addressView")));
        foreach (XmlElement other in root.SelectNodes("otherDevice"))
            otherDevices.Add(ParsePhysicalAddress(other.GetAttribute("physicalAddress")));
        foreach (XmlElement main in root.SelectNodes("main"))
        {
            ETSAddress mainGroup = AddETS(ETSGroupLevel.Main, main, null);
            foreach (XmlElement middle in main.SelectNodes("middle"))
            {
                ETSAddress middleGroup = AddETS(ETSGroupLevel.Middle, middle, mainGroup);
                foreach (XmlElement sub in middle.SelectNodes("sub"))
                    AddETS(ETSGroupLevel.Sub, sub, middleGroup);
            }
            foreach (XmlElement sub in main.SelectNodes("sub"))
                AddETS(ETSGroupLevel.Sub, sub, mainGroup);
        }
        foreach (XmlElement room in root.SelectNodes("room"))
            rooms.Add(new Room(room.GetAttribute("name")));
        foreach (XmlElement function in root.SelectNodes("function"))
            functions.Add(new PPFunction(function.GetAttribute("name")));
        foreach (XmlElement room in root.SelectNodes("room"))
            roomFunctions[room.GetAttribute("name")] = Names(room.SelectNodes("function"));
        foreach (XmlElement function in root.SelectNodes("function"))
            functionRooms[function.GetAttribute("name")] = Names(function.SelectNodes("room"));
        foreach (XmlElement address in root.SelectNodes("pushButtonAddress"))
        {
            ppAddresses.Add(new PPAddress(PPAddress.GetNumber(address.GetAttribute("number")), address.GetAttribute("name"),
                rooms.Find(r => r.Name == address.GetAttribute("room")), functions.Find(f => f.Name == address.GetAttribute("function")),
                (ObjectType)Enum.Parse(typeof(ObjectType), address.GetAttribute("type"))));
        }
        foreach (XmlElement association in root.SelectNodes("association"))
        {
            ushort number = PPAddress.GetNumber(association.GetAttribute("groupAddress"));
            associationFlags.Add(new AssociationFlags(number, association.GetAttribute("send") == "true", association.GetAttribute("groupSpeaker") == "true"));
            addressTypes[number] = (ObjectType)Enum.Parse(typeof(ObjectType), association.GetAttribute("type"));
        }
    }

    private static string[] Names(XmlNodeList nodes)
    {
        List<string> names = new List<string>();
        foreach (XmlElement node in nodes)
            names.Add(node.GetAttribute("name"));
        return names.ToArray();
    }

    private ETSAddress AddETS(ETSGroupLevel level, XmlElement element, ETSAddress parent)
    {
        ETSAddress address = new ETSAddress(level, ushort.Parse(element.GetAttribute("number")), element.GetAttribute("name")) { Parent = parent };
        etsAddresses.Add(address);
        return address;
    }

    /// <summary>
    /// Reads a physical address "area.line.device" into area (4 bits), line (4 bits) and device (8 bits).
    /// </summary>
    private static ushort ParsePhysicalAddress(string text)
    {
        string[] parts = text.Split('.');
        return (ushort)(int.Parse(parts[0]) << 12 | int.Parse(parts[1]) << 8 | int.Parse(parts[2]));
    }

    public Address.Level AddressLevel { get; private set; }

    /// <summary>
    /// The tool's device in the host project.
    /// </summary>
    public OuterDevice OuterDevice { get; private set; }

    /// <summary>
    /// The image last saved, the associations last saved, and whether the host was told to exit.
    /// </summary>
    public byte[] Blob { get; private set; }
    public AssociationItem[] Associations { get; private set; }
    public bool Exited { get; private set; }

    #region ETS
    /// <summary>
    /// The number of the group of that level the address lies in (the address itself included), or 0.
    /// </summary>
    private static ushort GroupOf(ETSAddress address, ETSGroupLevel groupLevel)
    {
        for (ETSAddress level = address; level != null; level = level.Parent as ETSAddress)
            if (!level.IsRoot && level.GroupLevel == groupLevel)
                return level.Number;
        return 0;
    }

    /// <summary>
    /// The addresses of one level: all main groups, the middle groups of a main group, or the sub
    /// groups of a middle group (of a main group with two levels).
    /// </summary>
    public ETSAddress[] GetETSAddresses(ETSGroupLevel groupLevel, ushort main, ushort middle)
    {
        return Array.ConvertAll(FindETS(groupLevel, main, middle).ToArray(), new Converter<ETSAddress, ETSAddress>(Copy));
    }

    private List<ETSAddress> FindETS(ETSGroupLevel groupLevel, ushort main, ushort middle)
    {
        return etsAddresses.FindAll(a => a.GroupLevel == groupLevel
            && (groupLevel == ETSGroupLevel.Main || GroupOf(a, ETSGroupLevel.Main) == main)
            && (groupLevel != ETSGroupLevel.Sub || AddressLevel == Address.Level.TwoLevel || GroupOf(a, ETSGroupLevel.Middle) == middle));
    }

    private ETSAddress Copy(ETSAddress address)
    {
        ETSAddress copy = new ETSAddress(address.GroupLevel, address.Number, address.HasDefaultName ? null : address.Name) { IsNew = address.IsNew };
        handedOut[copy.ID] = address;
        return copy;
    }

    /// <summary>
    /// Takes new and changed addresses; a new one whose number its level already holds is refused.
    /// </summary>
    public ETSAddress[] SaveETSAddresses(ETSAddress[] addresses)
    {
        List<ETSAddress> saved = new List<ETSAddress>();
        foreach (ETSAddress address in addresses)
        {
            Item kept;
            ETSAddress record;
            if (handedOut.TryGetValue(address.ID, out kept))
            {
                record = (ETSAddress)kept;
                record.Number = address.Number;
            }
            else
            {
                ETSGroupLevel level = address.GroupLevel;
                ushort main = GroupOf(address, ETSGroupLevel.Main), middle = GroupOf(address, ETSGroupLevel.Middle);
                if (FindETS(level, main, middle).Exists(a => a.Number == address.Number))
                    continue;
                ETSGroupLevel parentLevel = level == ETSGroupLevel.Sub && AddressLevel == Address.Level.ThreeLevel ? ETSGroupLevel.Middle : ETSGroupLevel.Main;
                record = new ETSAddress(level, address.Number, null)
                {
                    Parent = level == ETSGroupLevel.Main ? null : FindETS(parentLevel, main, 0).Find(a => a.Number == (parentLevel == ETSGroupLevel.Main ? main : middle))
                };
                etsAddresses.Add(record);
                handedOut[address.ID] = record;
            }
            record.SetName(address.HasDefaultName ? null : address.Name);
            record.IsNew = address.IsNew;
            saved.Add(address);
        }
        return saved.ToArray();
    }

    /// <summary>
    /// Removes the addresses and the groups and addresses under them.
    /// </summary>
    public void DeleteETSAddresses(ETSAddress[] addresses)
    {
        foreach (ETSAddress address in addresses)
        {
            Item record;
            if (handedOut.TryGetValue(address.ID, out record))
                etsAddresses.RemoveAll(a => a == record || a.Parent == record || (a.Parent != null && a.Parent.Parent == record));
        }
    }

    /// <summary>
    /// The name the host holds for a main group, or a middle group of a main group.
    /// </summary>
    public string GetChangedAddressName(ETSGroupLevel groupLevel, ushort main, ushort middle)
    {
        ETSAddress address = etsAddresses.Find(a => a.GroupLevel == groupLevel && a.Number == (groupLevel == ETSGroupLevel.Main ? main : middle)
            && (groupLevel == ETSGroupLevel.Main || GroupOf(a, ETSGroupLevel.Main) == main));
        return address == null ? null : address.Name;
    }
    #endregion

    #region PowerProject
    public PPAddress[] GetAllPowerProjectAddresses()
    {
        return Array.ConvertAll(ppAddresses.ToArray(), new Converter<PPAddress, PPAddress>(Copy));
    }

    private PPAddress Copy(PPAddress address)
    {
        PPAddress copy = new PPAddress(address.Number, address.HasDefaultName ? null : address.Name, address.Room, address.Function, address.ObjectType) { IsNew = address.IsNew };
        handedOut[copy.ID] = address;
        return copy;
    }

    /// <summary>
    /// Takes new and changed push-button addresses; a new one whose number another holds is refused.
    /// </summary>
    public PPAddress[] SavePowerProjectAddresses(PPAddress[] addresses)
    {
        List<PPAddress> saved = new List<PPAddress>();
        foreach (PPAddress address in addresses)
        {
            Item kept;
            PPAddress record;
            if (handedOut.TryGetValue(address.ID, out kept))
            {
                record = (PPAddress)kept;
            }
            else
            {
                if (ppAddresses.Exists(a => a.Number == address.Number))
                    continue;
                record = new PPAddress(address.Number, null, null, null, address.ObjectType);
                ppAddresses.Add(record);
                handedOut[address.ID] = record;
            }
            record.Number = address.Number;
            record.SetName(address.HasDefaultName ? null : address.Name);
            record.Room = address.Room;
            record.Function = address.Function;
            record.ObjectType = address.ObjectType;
            record.IsNew = address.IsNew;
            saved.Add(address);
        }
        return saved.ToArray();
    }

    public void DeletePowerProjectAddresses(PPAddress[] addresses)
    {
        foreach (PPAddress address in addresses)
        {
            Item record;
            if (handedOut.TryGetValue(address.ID, out record))
                ppAddresses.Remove((PPAddress)record);
        }
    }

    /// <summary>
    /// The rooms of the project, or those filed under a function.
    /// </summary>
    public Room[] GetRooms(PPItemParent itemParent, Guid parent)
    {
        if (itemParent == PPItemParent.Project)
            return rooms.ToArray();
        return Filed<Room>(parent, functionRooms, name => new Room(name));
    }

    /// <summary>
    /// The functions of the project, or those filed under a room.
    /// </summary>
    public PPFunction[] GetFunctions(PPItemParent itemParent, Guid parent)
    {
        if (itemParent == PPItemParent.Project)
            return functions.ToArray();
        return Filed<PPFunction>(parent, roomFunctions, name => new PPFunction(name));
    }

    private T[] Filed<T>(Guid parent, Dictionary<string, string[]> byName, Func<string, T> make) where T : Item
    {
        Item owner = FindItem(parent);
        string[] names;
        if (owner == null || !byName.TryGetValue(owner.Name, out names))
            return new T[0];
        T[] items = Array.ConvertAll(names, new Converter<string, T>(make));
        foreach (T item in items)
            filing[item.ID] = item;
        return items;
    }

    private Item FindItem(Guid id)
    {
        Item item;
        if (filing.TryGetValue(id, out item))
            return item;
        return (Item)rooms.Find(r => r.ID == id) ?? functions.Find(f => f.ID == id);
    }

    /// <summary>
    /// The addresses filed under a room or function (matched by name; one filed under the other
    /// kind also matches the other's name).
    /// </summary>
    public PPAddress[] GetAddresses(AddressParent addressParent, Guid parent, Guid parentParent)
    {
        Item owner = FindItem(parent);
        if (owner == null)
            return new PPAddress[0];
        Item outer = FindItem(parentParent);
        return Array.ConvertAll(ppAddresses.FindAll(a =>
        {
            Item room = a.Room, function = a.Function;
            if (addressParent == AddressParent.Room)
                return room != null && room.Name == owner.Name && (outer == null || (function != null && function.Name == outer.Name));
            return function != null && function.Name == owner.Name && (outer == null || (room != null && room.Name == outer.Name));
        }).ToArray(), new Converter<PPAddress, PPAddress>(Copy));
    }
    #endregion

    #region host services
    public bool SaveAssociations(AssociationItem[] associations)
    {
        Associations = associations;
        return true;
    }

    public AssociationFlags[] GetAssociationsWithSendFlagAndGroupSpeaker()
    {
        return associationFlags.ToArray();
    }

    public bool SaveBlob(byte[] blob)
    {
        Blob = blob;
        Console.Error.WriteLine("HostApplication: SaveBlob {0} bytes", blob == null ? 0 : blob.Length);
        return true;
    }

    /// <summary>
    /// False when another device of the host uses one of the addresses with another data type.
    /// </summary>
    public bool CheckAddressSizes(AddressItem[] addresses, bool all)
    {
        foreach (AddressItem address in addresses)
        {
            ObjectType type;
            if (addressTypes.TryGetValue(address.GroupAddress, out type) && type != address.ObjectType)
                return false;
        }
        return true;
    }

    /// <summary>
    /// False when another device holds the device's physical address; with save the settings are kept.
    /// </summary>
    public bool SaveOuterDeviceSettings(bool save)
    {
        if (otherDevices.Contains(OuterDevice.PhysicalAddress))
            return false;
        if (save)
            Console.Error.WriteLine("HostApplication: device settings saved, {0:X4} at {1}", OuterDevice.PhysicalAddress, OuterDevice.InstallationPlace);
        return true;
    }

    public void Exit()
    {
        Exited = true;
        Console.Error.WriteLine("HostApplication: Exit");
    }
    #endregion
}
