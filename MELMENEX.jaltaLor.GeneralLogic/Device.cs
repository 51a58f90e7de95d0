using System;
using System.Collections.Generic;
using PD = MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// A device of the project: an instance of a product of the product database, with its
    /// channels and the areas (subsystems) that take further modules.
    /// </summary>
    public class Device : Item
    {
        private readonly PD.Product product;
        private readonly Channel[] channels;
        private readonly SubSystem[] subSystems;

        public Device(Item parent, PD.Product product)
        {
            Parent = parent;
            this.product = product;
            channels = new Channel[product.Channels.Length];
            for (int i = 0; i < channels.Length; i++)
            {
                channels[i] = new Channel(this, product.Channels[i], i);
            }
            subSystems = new SubSystem[product.SubSystems.Length];
            for (int i = 0; i < subSystems.Length; i++)
            {
                subSystems[i] = new SubSystem(this, product.SubSystems[i], i);
            }
        }

        public PD.Product Product
        {
            get { return product; }
        }

        /// <summary>
        /// The products the device can be changed to.
        /// </summary>
        public PD.Product[] Products
        {
            get { return product.Products; }
        }

        public override string Name
        {
            get { return product.Name; }
        }

        public Channel[] Channels
        {
            get { return channels; }
        }

        public SubSystem[] SubSystems
        {
            get { return subSystems; }
        }

        /// <summary>
        /// The device that holds the areas for further modules: this one, when it has areas.
        /// </summary>
        public Device AttachedDevice
        {
            get { return subSystems.Length > 0 ? this : null; }
        }

        /// <summary>
        /// A module is active while its area holds it; a device of the project always is.
        /// </summary>
        public bool IsActive
        {
            get { return !(Parent is SubSystem) || ((SubSystem)Parent).IsActive; }
        }

        public override Item[] Children()
        {
            return channels;
        }

        protected override Command[] Commands
        {
            get { return new Command[] { Command.Expand, Command.Collapse }; }
        }
    }

    /// <summary>
    /// An area of a device that holds one product of its options; the first option leaves it empty.
    /// </summary>
    public class SubSystem : Item
    {
        private readonly Device owner;
        private readonly PD.SubSystem pdSubSystem;
        private readonly int index;
        private Device attachedDevice;

        /// <summary>
        /// An area is listed beside its device, so it is a child of the device's parent.
        /// </summary>
        public SubSystem(Device owner, PD.SubSystem pdSubSystem, int index)
        {
            Parent = owner.Parent;
            this.owner = owner;
            this.pdSubSystem = pdSubSystem;
            this.index = index;
            Place(0);
        }

        public PD.SubSystem PDSubSystem
        {
            get { return pdSubSystem; }
        }

        public override string Name
        {
            get { return pdSubSystem.Name; }
        }

        /// <summary>
        /// The device of the product the area holds.
        /// </summary>
        public Device AttachedDevice
        {
            get { return attachedDevice; }
        }

        public bool IsActive
        {
            get { return !PD.Product.IsInactiv(attachedDevice.Product, pdSubSystem.Products); }
        }

        public override Item[] Children()
        {
            return IsActive ? new Item[] { attachedDevice } : new Item[0];
        }

        public override string[] GetOptionList()
        {
            string[] names = new string[pdSubSystem.Products.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = pdSubSystem.Products[i].Name;
            }
            return names;
        }

        public override ushort OptionIndex
        {
            get { return (ushort)Math.Max(0, Array.IndexOf(pdSubSystem.Products, attachedDevice.Product)); }
        }

        /// <summary>
        /// The owner's placement rules decide whether the area may take the product.
        /// </summary>
        public override bool CanAttachOption(ushort optionIndex)
        {
            if (optionIndex >= pdSubSystem.Products.Length)
                return false;
            try
            {
                return owner.Product.CanAdd(pdSubSystem, pdSubSystem.Products[optionIndex]);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public override void AttachOption(ushort optionIndex)
        {
            Place(optionIndex);
            Project.DeviceChanged(owner, new ChangeEventDescription(this, ChangeEventSpecifier.ValueChange));
        }

        private void Place(int optionIndex)
        {
            PD.Product product = (PD.Product)Activator.CreateInstance(pdSubSystem.Products[optionIndex].GetType());
            owner.Product.UsedProducts[index] = product;
            attachedDevice = new Device(this, product);
        }

        protected override Command[] Commands
        {
            get { return new Command[] { Command.Expand, Command.Collapse }; }
        }
    }

    /// <summary>
    /// A channel of a device, running one application.
    /// </summary>
    public class Channel : Item
    {
        private readonly PD.Channel pdChannel;
        private readonly Device device;
        private readonly int number;
        private readonly Application application;

        public Channel(Device device, PD.Channel pdChannel, int number)
        {
            Parent = device;
            this.device = device;
            this.pdChannel = pdChannel;
            this.number = number;
            application = new Application(this, pdChannel.Application);
        }

        public override string Name
        {
            get { return pdChannel.Name; }
        }

        /// <summary>
        /// The channel's number in its device, from 0.
        /// </summary>
        public int Number
        {
            get { return number; }
        }

        public Device Device
        {
            get { return device; }
        }

        public Application Application
        {
            get { return application; }
        }

        public Channel[] Channels
        {
            get { return new Channel[0]; }
        }

        public bool IsActive
        {
            get { return device.IsActive; }
        }

        public override Item[] Children()
        {
            List<Item> shown = new List<Item>();
            foreach (CommunicationObject communicationObject in application.CommunicationObjects)
            {
                if (communicationObject.Exists && communicationObject.Visible)
                    shown.Add(communicationObject);
            }
            return shown.ToArray();
        }

        protected override Command[] Commands
        {
            get { return new Command[] { Command.Expand, Command.Collapse }; }
        }
    }

    /// <summary>
    /// The application of a channel: its parameters and communication objects, whose parent it is.
    /// </summary>
    public class Application : Item
    {
        private readonly PD.Application pdApplication;
        private readonly Channel channel;
        private readonly Parameter[] parameters;
        private readonly CommunicationObject[] communicationObjects;

        public Application(Channel channel, PD.Application pdApplication)
        {
            Parent = channel;
            this.channel = channel;
            this.pdApplication = pdApplication;
            parameters = new Parameter[pdApplication.Parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = Parameter.Create(pdApplication.Parameters[i], channel, this);
            }
            communicationObjects = new CommunicationObject[pdApplication.CommunicationObjects.Length];
            for (int i = 0; i < communicationObjects.Length; i++)
            {
                communicationObjects[i] = new CommunicationObject(this, pdApplication.CommunicationObjects[i]);
            }
        }

        public override string Name
        {
            get { return pdApplication.Name; }
        }

        public Channel Channel
        {
            get { return channel; }
        }

        public Parameter[] Parameters
        {
            get { return parameters; }
        }

        public CommunicationObject[] CommunicationObjects
        {
            get { return communicationObjects; }
        }

        public PDBEnums.AppType AppType
        {
            get { return pdApplication.AppType; }
        }

        internal PD.Application PDApplication
        {
            get { return pdApplication; }
        }
    }
}
