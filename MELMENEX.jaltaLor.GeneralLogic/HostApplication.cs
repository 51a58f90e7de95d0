using System;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// The services of the engineering program that hosts the tool.
    /// </summary>
    public interface IHostApplication
    {
        bool SaveAssociations(AssociationItem[] associations);
        AssociationFlags[] GetAssociationsWithSendFlagAndGroupSpeaker();
        bool SaveBlob(byte[] blob);
        bool CheckAddressSizes(AddressItem[] addresses, bool all);
        bool SaveOuterDeviceSettings(bool save);
        void Exit();
    }

    /// <summary>
    /// An ETS host: group addresses in main, middle and sub groups.
    /// </summary>
    public interface IETS
    {
        ETSAddress[] SaveETSAddresses(ETSAddress[] addresses);
        ETSAddress[] GetETSAddresses(ETSGroupLevel groupLevel, ushort main, ushort middle);
        void DeleteETSAddresses(ETSAddress[] addresses);
        string GetChangedAddressName(ETSGroupLevel groupLevel, ushort main, ushort middle);
    }

    /// <summary>
    /// A PowerProject host: push-button addresses filed under rooms and functions.
    /// </summary>
    public interface IPowerProject
    {
        PPAddress[] GetAllPowerProjectAddresses();
        PPAddress[] SavePowerProjectAddresses(PPAddress[] addresses);
        void DeletePowerProjectAddresses(PPAddress[] addresses);
        PPAddress[] GetAddresses(AddressParent addressParent, Guid parent, Guid parentParent);
        Room[] GetRooms(PPItemParent itemParent, Guid parent);
        PPFunction[] GetFunctions(PPItemParent itemParent, Guid parent);
    }

    /// <summary>
    /// What the addresses asked for are filed under.
    /// </summary>
    public enum AddressParent
    {
        Room,
        Function
    }

    /// <summary>
    /// What the rooms or functions asked for belong to.
    /// </summary>
    public enum PPItemParent
    {
        Project,
        Room,
        Function
    }

    /// <summary>
    /// An association of the device as the host keeps it: an object linked to a group address.
    /// </summary>
    public class AssociationItem
    {
        public AssociationItem(ushort groupAddress, uint objectNumber, bool sending)
        {
            GroupAddress = groupAddress;
            ObjectNumber = objectNumber;
            Sending = sending;
        }

        public ushort GroupAddress { get; private set; }
        public uint ObjectNumber { get; private set; }
        public bool Sending { get; private set; }
    }

    /// <summary>
    /// A group address as the other devices of the host project use it: whether one of them sends
    /// on it and whether it is their group speaker.
    /// </summary>
    public class AssociationFlags
    {
        public AssociationFlags(ushort groupAddress, bool sendFlag, bool groupSpeaker)
        {
            GroupAddress = groupAddress;
            SendFlag = sendFlag;
            GroupSpeaker = groupSpeaker;
        }

        public ushort GroupAddress { get; private set; }
        public bool SendFlag { get; private set; }
        public bool GroupSpeaker { get; private set; }
    }

    /// <summary>
    /// A group address with the data type an object would send on it.
    /// </summary>
    public class AddressItem
    {
        public AddressItem(ushort groupAddress, ObjectType objectType)
        {
            GroupAddress = groupAddress;
            ObjectType = objectType;
        }

        public ushort GroupAddress { get; private set; }
        public ObjectType ObjectType { get; private set; }
    }
}
