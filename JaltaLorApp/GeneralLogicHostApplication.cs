/*
 * Two adapter classes expose one HostApplication object through pairs of interfaces: the first
 * through IPowerProject and IHostApplication, the second through IETS and IHostApplication. Each
 * interface member is implemented explicitly and passes its arguments straight to the method of
 * the same name on the stored hostApplication, returning that method's result unchanged. The
 * classes share no state with each other, and each holds only the object given to its constructor.
 * Only the ETS address save adds a step of its own: it writes a log line before the call is passed
 * on.
 */
using System;
using MELMENEX.jaltaLor.GeneralLogic;

namespace JaltaLorApp
{
    /// <summary>
    /// Wraps the PowerProject methods of a HostApplication object
    /// </summary>
    public class GeneralLogicPPHostApplication : IPowerProject, IHostApplication 
    {
        /// <summary>
        /// Every forwarding member uses this field, and it is protected so a subclass can reach the
        /// same wrapped object.
        /// </summary>
        protected HostApplication hostApplication;

        /// <summary>
        /// No null check is made here, so a null argument only shows up as a NullReferenceException
        /// at the first forwarded call.
        /// </summary>
        public GeneralLogicPPHostApplication(HostApplication hostApplication)
        {
            this.hostApplication = hostApplication;
        }


        #region IPowerProject Members

        /// <summary>
        /// These are explicit implementations, so the members can be called only through an
        /// IPowerProject or IHostApplication reference, not through the class type.
        /// </summary>
        PPAddress[] IPowerProject.GetAllPowerProjectAddresses()
        {
            return hostApplication.GetAllPowerProjectAddresses();
        }

	    PPAddress[] IPowerProject.SavePowerProjectAddresses(PPAddress[] addresses)
        {
            return hostApplication.SavePowerProjectAddresses(addresses);
        }

        void IPowerProject.DeletePowerProjectAddresses(PPAddress[] addresses)
        {
            hostApplication.DeletePowerProjectAddresses(addresses);
        }

        /// <summary>
        /// Both Guid arguments and the AddressParent value pass through untouched, and
        /// HostApplication decides how they narrow the result.
        /// </summary>
        PPAddress[] IPowerProject.GetAddresses(AddressParent addressParent, Guid parent, Guid parentParent)
        {
            return hostApplication.GetAddresses(addressParent, parent, parentParent);
        }

        Room[] IPowerProject.GetRooms(PPItemParent itemParent, Guid parent)
        {
            return hostApplication.GetRooms(itemParent, parent);
        }

        PPFunction[] IPowerProject.GetFunctions(PPItemParent itemParent, Guid parent)
        {
            return hostApplication.GetFunctions(itemParent, parent);
        }

        #endregion

        #region IHostApplication Members

        bool IHostApplication.SaveAssociations(AssociationItem[] associations)
        {
            return hostApplication.SaveAssociations(associations);
        }

        AssociationFlags[] IHostApplication.GetAssociationsWithSendFlagAndGroupSpeaker()
        {
            return hostApplication.GetAssociationsWithSendFlagAndGroupSpeaker();
        }

        bool IHostApplication.SaveBlob(byte[] blob)
        {
            return hostApplication.SaveBlob(blob);
        }

        bool IHostApplication.CheckAddressSizes(AddressItem[] addresses, bool all)
        {
            return hostApplication.CheckAddressSizes(addresses, all);
        }


        bool IHostApplication.SaveOuterDeviceSettings(bool save)
        {
            return hostApplication.SaveOuterDeviceSettings(save);
        }

        void IHostApplication.Exit()
        {
            hostApplication.Exit();
        }

        #endregion
    }

    /// <summary>
    /// Wraps the ETS methods of a HostApplication object
    /// </summary>
    public class GeneralLogicETSHostApplication : IETS,IHostApplication 
    {
        protected HostApplication hostApplication;

        public GeneralLogicETSHostApplication(HostApplication hostApplication)
        {
            this.hostApplication = hostApplication;
        }


        #region IETS Members

        ETSAddress[] IETS.SaveETSAddresses(ETSAddress[] addresses)
        {
            // The log entry is written before the call is forwarded, so it appears even if the
            // save then throws, and no completion entry follows here.
            Logging.WriteLine("{FDAA29F8-D233-4071-9986-42ED3B6A51C7}Save new ETS addresses: started.");
            return hostApplication.SaveETSAddresses(addresses);
        }

        /// <summary>
        /// This wrapper does not range-check main or middle and passes them on as given.
        /// </summary>
        ETSAddress[] IETS.GetETSAddresses(ETSGroupLevel groupLevel, ushort main, ushort middle)
        {
            return hostApplication.GetETSAddresses(groupLevel, main, middle);
        }

        void IETS.DeleteETSAddresses(ETSAddress[] addresses)
        {
            hostApplication.DeleteETSAddresses(addresses);
        }

        string IETS.GetChangedAddressName(ETSGroupLevel groupLevel, ushort main, ushort middle)
        {
            return hostApplication.GetChangedAddressName(groupLevel, main, middle);
        }


        #endregion

        #region IHostApplication Members

        /// <summary>
        /// These members match the PowerProject wrapper's IHostApplication members one for one, so
        /// a change to that interface must be made in both classes.
        /// </summary>
        bool IHostApplication.SaveAssociations(AssociationItem[] associations)
        {
            return hostApplication.SaveAssociations(associations);
        }

        AssociationFlags[] IHostApplication.GetAssociationsWithSendFlagAndGroupSpeaker()
        {
            return hostApplication.GetAssociationsWithSendFlagAndGroupSpeaker();
        }

        bool IHostApplication.SaveBlob(byte[] blob)
        {
            return hostApplication.SaveBlob(blob);
        }

        bool IHostApplication.CheckAddressSizes(AddressItem[] addresses, bool all)
        {
            return hostApplication.CheckAddressSizes(addresses, all);
        }

        bool IHostApplication.SaveOuterDeviceSettings(bool save)
        {
            return hostApplication.SaveOuterDeviceSettings(save);
        }

        void IHostApplication.Exit()
        {
            hostApplication.Exit();
        }

        #endregion
    }
}
