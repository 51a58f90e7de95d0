using System;
using JaltaLorApp;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductDatabase;
using Xunit;

namespace JaltaLor.Tests.Host
{
    /// <summary>
    /// The model's addresses and host services through 006's wrappers over the host stand-in and
    /// its HostProject.xml.
    /// </summary>
    public class HostTests
    {
        HostApplication host;
        Project project;

        /// <summary>
        /// The project as the start opens it, and the host stand-in behind the wrapper.
        /// </summary>
        Project Open(bool isETS)
        {
            project = Program.OpenProject(isETS);
            // This reads the private field "hostApplication" of the static wrapper through
            // reflection. Renaming that field breaks every test here.
            host = (HostApplication)Project.HostApplication.GetType().GetField("hostApplication", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Project.HostApplication);
            return project;
        }

        static string[] Names(Item[] items)
        {
            return Array.ConvertAll(items, i => i.Name);
        }

        [Fact]
        public void EtsAddressesAreReadByLevelAndSaved()
        {
            Open(true);
            ETSAddress root = new ETSAddress { Project = project };
            ETSAddress[] mains = root.SubAddresses;
            Assert.Equal(new[] { "Lighting", "Blinds" }, Names(mains));
            ETSAddress groundFloor = mains[0].SubAddresses[0];
            Assert.Equal(new[] { "Hall light", "Kitchen light" }, Names(groundFloor.SubAddresses));
            // The sub number within its group is 2, shown in main/middle/sub form as 0/0/2.
            Assert.Equal(2, Address.GetNumber(groundFloor.SubAddresses[1]));
            Assert.Equal("0/0/2", groundFloor.SubAddresses[1].FormattedNumber);

            // This adds two addresses from number 3. Kitchen light is 2, so the spots get 3 and 4.
            // With true, every new address takes the given name.
            groundFloor.AddMoreAddresses(2, 3, "Spot", true);
            Assert.Equal(new[] { "Hall light", "Kitchen light", "Spot", "Spot" }, Names(groundFloor.SubAddresses));
            Assert.Equal(4, groundFloor.SubAddresses[3].Number);
        }

        [Fact]
        public void ASubGroupNumberIsCheckedAgainstItsRangeItsSiblingsAndZero()
        {
            Open(true);
            // The hall group already uses 1 and 2, so the new child gets 3.
            ETSAddress sub = new ETSAddress { Project = project }.SubAddresses[0].SubAddresses[0].CreateNewChildAddress(0, "", false);
            Assert.Equal(3, sub.Number);
            // A sub number is valid only from 1 to 255 and only if no sibling uses it. That rules
            // out 256, 2 and 0.
            Assert.True(sub.IsValid(255));
            Assert.False(sub.IsValid(256));
            Assert.False(sub.IsValid(2));
            Assert.False(sub.IsValid(0));
        }

        [Fact]
        public void PowerProjectRoomsFunctionsAndAddresses()
        {
            Open(false);
            Assert.Equal(new[] { "Hall", "Kitchen" }, Names(project.Rooms));
            Room kitchen = project.Rooms[1];
            Assert.Equal(new[] { "Light", "Blinds" }, Names(kitchen.Functions));
            Assert.Equal(new[] { "Kitchen light", "Kitchen blind" }, Names(kitchen.Addresses));
            Assert.Equal(new[] { "Hall", "Kitchen" }, Names(project.Functions[0].Rooms));
            Assert.Equal(new[] { "Kitchen light" }, Names(kitchen.Functions[0].Addresses));
            // The address 1/0/1 packs to 0x0801: main 1 gives 0x0800, and sub 1 adds 1.
            Assert.Equal(0x0801, PPAddress.GetNumber("1/0/1"));

            kitchen.AddMoreAddresses(2, PPAddress.GetNumber("0/0/3"), "Spot", true, ObjectType.Switch, project.Functions[0]);
            // Three addresses come from the host project and two are added here, giving 5.
            Assert.Equal(5, PPAddress.AddressesCount);
            Assert.Equal(new[] { "Kitchen light", "Kitchen blind", "Spot", "Spot" }, Names(kitchen.Addresses));
            PPAddress spot = kitchen.Addresses[2];
            // 0/0/1 is already in use and 0 is refused, while 0/0/9 is free.
            Assert.False(spot.IsValid(PPAddress.GetNumber("0/0/1")));
            Assert.True(spot.IsValid(PPAddress.GetNumber("0/0/9")));
            Assert.False(spot.IsValid(0));
        }

        static CommunicationObject Object(Device device, int channel, int index)
        {
            return device.Channels[channel].Application.CommunicationObjects[index];
        }

        [Fact]
        public void GeneralFunctionsLinkAndNewAddressesKeepTheirNameAndLeaveLinksAlone()
        {
            Open(true);
            ETSAddress root = new ETSAddress { Project = project };
            root.SubAddresses[0].SubAddresses[0].SubAddresses[1].Drop(Object(project.Devices[1], 0, 0), DropAction.Copy);
            // The host stores the object's number in the device (4), not its list index 0.
            Assert.Equal(4u, host.Associations[0].ObjectNumber);
            Assert.Equal(1, project.GetImage()[0]);
            root.SubAddresses[0].SubAddresses[0].SubAddresses[0].Drop(Object(project.Devices[0], 0, 0), DropAction.Copy);
            Assert.Equal(2, host.Associations.Length);

            // With false, only the first new address takes the name. The second gets the default
            // "Address 3".
            root.AddMoreAddresses(2, 2, "Heating", false);
            Assert.Equal(new[] { "Lighting", "Blinds", "Heating", "Address 3" }, Names(root.SubAddresses));
            // Adding addresses does not renumber existing links, so the association still points
            // at 2.
            Assert.Equal(2, Object(project.Devices[1], 0, 0).Associations[0].Address.Number);

            // added in this session: new, and so deletable
            ETSAddress heating = root.SubAddresses[2];
            // Only addresses created in this session are new. Deleting Lighting, which came from
            // the host project, leaves it in place.
            Assert.True(heating.IsNew);
            heating.Execute(Command.Delete);
            root.SubAddresses[0].Execute(Command.Delete);
            Assert.Equal(new[] { "Lighting", "Blinds", "Address 3" }, Names(root.SubAddresses));
        }

        [Fact]
        public void ARenamedLinkRenamesEveryLinkOfItsAddressInTheHost()
        {
            Open(true);
            ETSAddress hall = new ETSAddress { Project = project }.SubAddresses[0].SubAddresses[0].SubAddresses[0];
            hall.Drop(Object(project.Devices[0], 0, 0), DropAction.Copy);
            hall.Drop(Object(project.Devices[0], 0, 2), DropAction.Copy);
            Address link = Object(project.Devices[0], 0, 2).Associations[0].Address;
            link.SetName("Hall spots");
            // SetName alone does not reach the host. GroupAddressChanged pushes the name to every
            // association of the address, shown as "number name".
            project.GroupAddressChanged(link, link.Number);
            Assert.Equal("0/0/1 Hall spots", Object(project.Devices[0], 0, 0).Associations[0].Name);
            Assert.Equal("Hall spots", new ETSAddress { Project = project }.SubAddresses[0].SubAddresses[0].SubAddresses[0].Name);
        }

        [Fact]
        public void ActionsAreFiledUnderTheChosenRoomRenamedInTheHostAndDeletedWhileNew()
        {
            Open(false);
            Room hall = project.Rooms[0], kitchen = project.Rooms[1];
            // The call is made on the hall but passes the kitchen's Light function, and the test
            // expects the addresses under the kitchen. The second address, made with false, is
            // named by its number, 0/0/4.
            hall.AddMoreAddresses(2, PPAddress.GetNumber("0/0/3"), "Porch light", false, ObjectType.Switch, kitchen.Functions[0]);
            Assert.Equal(new[] { "Kitchen light", "Kitchen blind", "Porch light", "Address 0/0/4" }, Names(kitchen.Addresses));

            PPAddress porch = project.PPAddresses()[3];
            porch.SetName("Porch lamp");
            project.GroupAddressChanged(porch, porch.Number);
            Assert.Equal("Porch lamp", kitchen.Addresses[2].Name);

            // The porch address is new, so Delete removes it. The hall's first address came from
            // the host and stays, which drops the count from 5 to 4.
            kitchen.Addresses[2].Execute(Command.Delete);
            hall.Addresses[0].Execute(Command.Delete);
            Assert.Equal(4, PPAddress.AddressesCount);
        }

        [Fact]
        public void ARenumberedInternalAddressIsFiledUnderItsNewNumber()
        {
            Open(true);
            // This creates internal addresses 10 and 11, both named because of true.
            new Address(true) { Parent = project }.AddMoreAddresses(2, "Gate link", true, 10);
            Address gate = project.InternalAddresses[10];
            gate.Drop(Object(project.Devices[0], 0, 2), DropAction.Copy);
            gate.Number = 15;
            // Modify re-files the address under its new key, 15.
            gate.Execute(Command.Modify);
            Assert.Same(gate, project.InternalAddresses[15]);
            // Address 11 cannot move to 15 while the gate holds it.
            Assert.False(project.InternalAddresses[11].IsValid(15));
            // Deleting the gate also removes its association, leaving only key 11.
            gate.Execute(Command.Delete);
            Assert.Equal(new ushort[] { 11 }, new System.Collections.Generic.List<ushort>(project.InternalAddresses.Keys).ToArray());
            Assert.Empty(Object(project.Devices[0], 0, 2).Associations);
        }
    }
}
