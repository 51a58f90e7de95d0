using System;
using System.Collections.Generic;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// The project: the logic module and the general-function device made from the product
    /// database, the internal addresses and favourites, and the events the views follow.
    /// </summary>
    public partial class Project : Item
    {
        private readonly Device[] devices;
        private readonly SortedDictionary<ushort, Address> internalAddresses = new SortedDictionary<ushort, Address>();
        private readonly Dictionary<ushort, AddressBase> externalFavourites = new Dictionary<ushort, AddressBase>();
        private readonly Dictionary<ushort, AddressBase> internalFavourites = new Dictionary<ushort, AddressBase>();
        private Room[] rooms;
        private PPFunction[] functions;

        /// <summary>
        /// The host the project is edited in, and its kind.
        /// </summary>
        public static IHostApplication HostApplication { get; set; }
        public static bool IsETS { get; set; }
        public static Address.Level AddressLevel { get; set; }

        private readonly IInitialTypes productDatabase;

        public Project(IInitialTypes productDatabase)
        {
            this.productDatabase = productDatabase;
            productDatabase.InitializeProductDB();
            devices = new Device[] {
                new Device(this, productDatabase.InitDeviceConfiguration()),
                new Device(this, productDatabase.GetGeneralFunction())
            };
            Associations = new AssociationList(this);
            AreaType = AreaType.Receiver;
        }

        public override string Name
        {
            get { return Strings.GetString("Project"); }
        }

        /// <summary>
        /// The logic module first, then the general functions.
        /// </summary>
        public Device[] Devices
        {
            get { return devices; }
        }

        public override Item[] Children()
        {
            return devices;
        }

        /// <summary>
        /// The kind of area the project installs into; areas of another kind are not shown.
        /// </summary>
        public AreaType AreaType { get; set; }

        /// <summary>
        /// The device as the host sees it.
        /// </summary>
        public OuterDevice OuterDevice { get; set; }

        public SortedDictionary<ushort, Address> InternalAddresses
        {
            get { return internalAddresses; }
        }

        public Dictionary<ushort, AddressBase> ExternalFavourites
        {
            get { return externalFavourites; }
        }

        public Dictionary<ushort, AddressBase> InternalFavourites
        {
            get { return internalFavourites; }
        }

        public Room[] Rooms
        {
            get
            {
                if (rooms == null)
                {
                    rooms = ((IPowerProject)HostApplication).GetRooms(PPItemParent.Project, Guid.Empty);
                    foreach (Room room in rooms)
                    {
                        room.Parent = this;
                    }
                }
                return rooms;
            }
        }

        public PPFunction[] Functions
        {
            get
            {
                if (functions == null)
                {
                    functions = ((IPowerProject)HostApplication).GetFunctions(PPItemParent.Project, Guid.Empty);
                    foreach (PPFunction function in functions)
                    {
                        function.Parent = this;
                    }
                }
                return functions;
            }
        }

        /// <summary>
        /// The host's push-button addresses by number.
        /// </summary>
        public Dictionary<ushort, PPAddress> PPAddresses()
        {
            Dictionary<ushort, PPAddress> addresses = new Dictionary<ushort, PPAddress>();
            foreach (PPAddress address in ((IPowerProject)HostApplication).GetAllPowerProjectAddresses())
            {
                address.Parent = this;
                addresses[address.Number] = address;
            }
            return addresses;
        }

        /// <summary>
        /// Whether the host holds an external group address of that number.
        /// </summary>
        internal bool IsExternalNumberTaken(ushort number)
        {
            if (!IsETS)
                return PPAddresses().ContainsKey(number);
            foreach (AssociationFlags flags in HostApplication.GetAssociationsWithSendFlagAndGroupSpeaker())
            {
                if (flags.GroupAddress == number)
                    return true;
            }
            return false;
        }

        public AssociationList Associations { get; private set; }

        /// <summary>
        /// The project's associations of one address.
        /// </summary>
        public class AssociationList
        {
            private readonly Project project;

            internal AssociationList(Project project)
            {
                this.project = project;
            }

            public Association[] Get(int number, bool isInternal)
            {
                List<Association> found = new List<Association>();
                foreach (Association association in project.AllAssociations())
                {
                    if (association.Address.Number == number && association.Address.IsInternal == isInternal)
                        found.Add(association);
                }
                return found.ToArray();
            }
        }

        internal List<Association> AllAssociations()
        {
            List<Association> associations = new List<Association>();
            foreach (CommunicationObject communicationObject in AllCommunicationObjects())
            {
                associations.AddRange(communicationObject.Associations);
            }
            return associations;
        }

        /// <summary>
        /// Every communication object of the devices, the modules in their areas included.
        /// </summary>
        internal List<CommunicationObject> AllCommunicationObjects()
        {
            List<CommunicationObject> objects = new List<CommunicationObject>();
            foreach (Channel channel in ImageChannels())
            {
                objects.AddRange(channel.Application.CommunicationObjects);
            }
            return objects;
        }

        /// <summary>
        /// The channels of a device and then those of the modules in its areas.
        /// </summary>
        private static List<Channel> Channels(Device device)
        {
            List<Channel> channels = new List<Channel>(device.Channels);
            foreach (SubSystem subSystem in device.SubSystems)
            {
                if (subSystem.IsActive)
                    channels.AddRange(Channels(subSystem.AttachedDevice));
            }
            return channels;
        }

        /// <summary>
        /// Hands the external associations of the logic module and its modules to the host.
        /// </summary>
        internal void SaveAssociations()
        {
            List<AssociationItem> items = new List<AssociationItem>();
            Dictionary<CommunicationObject, uint> numbers = ObjectNumbers();
            foreach (Association association in AllAssociations())
            {
                if (!association.Address.IsInternal)
                    items.Add(new AssociationItem(association.Address.Number, numbers[association.CommunicationObject], association.CommunicationObject.TransmitEnable));
            }
            HostApplication.SaveAssociations(items.ToArray());
        }

        #region events
        public event DeviceChanged OnDeviceChanged;
        public event SelectionChangedEventHandler SelectionChanged;
        public event GroupAddressEventHandler OnGroupAddressChanged;
        public event GroupAddressEventHandler OnGroupAddressDeleted;
        public event GroupAddressEventHandler OnGroupAddressMoved;
        public event GroupAddressEventHandler OnFavouritesChanged;

        /// <summary>
        /// While true, selection changes are not passed on.
        /// </summary>
        public bool IsSelectionChangedEventBlocked { get; set; }

        public void DeviceChanged(Device device, ChangeEventDescription description)
        {
            if (OnDeviceChanged != null)
                OnDeviceChanged(device, new ChangeEventArgs(description));
        }

        /// <summary>
        /// A change of the whole project: each device is told.
        /// </summary>
        public void ProjectChanged(Device device, ChangeEventDescription description)
        {
            foreach (Device each in devices)
            {
                DeviceChanged(each, description);
            }
        }

        public void OnSelectionChanged(object item, SelectionChangedEventArgs e)
        {
            if (!IsSelectionChangedEventBlocked && SelectionChanged != null)
                SelectionChanged(item, e);
        }

        /// <summary>
        /// An address was added, renamed or renumbered: the host keeps it, the associations to it
        /// follow its new number and name, and the views are told.
        /// </summary>
        public void GroupAddressChanged(Item address, int oldNumber)
        {
            AddressBase changed = address as AddressBase;
            if (changed != null && !changed.IsRoot)
            {
                changed.Save();
                Address link = changed.LinkAddress;
                if (link != null)
                {
                    foreach (Association association in Associations.Get(oldNumber, link.IsInternal))
                    {
                        association.Address.Number = link.Number;
                        association.Address.SetName(link.HasDefaultName ? null : link.Name);
                    }
                    SaveAssociations();
                }
            }
            if (OnGroupAddressChanged != null)
                OnGroupAddressChanged(address, new GroupAddressEventArgs());
        }

        public void GroupAddressMoved(Item address, int oldNumber, Item parent)
        {
            GroupAddressChanged(address, oldNumber);
            if (OnGroupAddressMoved != null)
                OnGroupAddressMoved(address, new GroupAddressEventArgs());
        }

        /// <summary>
        /// An address was removed: so are the associations to it.
        /// </summary>
        internal void GroupAddressDeleted(AddressBase address)
        {
            Address link = address.LinkAddress;
            if (link != null)
            {
                foreach (Association association in Associations.Get(link.Number, link.IsInternal))
                {
                    association.CommunicationObject.Remove(association);
                }
            }
            if (OnGroupAddressDeleted != null)
                OnGroupAddressDeleted(address, new GroupAddressEventArgs());
        }

        /// <summary>
        /// An address was added to the favourites or removed from them: the views are told.
        /// </summary>
        public void FavouritAdded(AddressBase address)
        {
            address.IsFavourite = true;
            if (OnFavouritesChanged != null)
                OnFavouritesChanged(address, new GroupAddressEventArgs());
        }

        public void FavouritDeleted(AddressBase address)
        {
            address.IsFavourite = false;
            if (OnFavouritesChanged != null)
                OnFavouritesChanged(address, new GroupAddressEventArgs());
        }
        #endregion
    }
}
