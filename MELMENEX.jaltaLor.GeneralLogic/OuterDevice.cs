namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// The device as the host project sees it: its physical address (area.line.device in 4, 4
    /// and 8 bits), its room and installation place, and how the host files its addresses.
    /// </summary>
    public class OuterDevice
    {
        public OuterDevice(ushort physicalAddress, string actualRoomName, string installationPlace, Address.ViewType addressViewType)
        {
            PhysicalAddress = physicalAddress;
            ActualRoomName = actualRoomName;
            InstallationPlace = installationPlace;
            AddressViewType = addressViewType;
        }

        public ushort PhysicalAddress { get; set; }
        public string ActualRoomName { get; private set; }
        public string InstallationPlace { get; set; }
        public Address.ViewType AddressViewType { get; private set; }
    }
}
