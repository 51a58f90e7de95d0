using System;
using System.Collections.Generic;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductDatabase;
using Xunit;

namespace JaltaLor.Tests.GeneralLogic
{
    /// <summary>
    /// The model on a project made from the product database, as the program makes it.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this list starts empty each time and each
        /// test can read its own first event at index 0.
        /// </summary>
        readonly Project project;
        readonly List<ChangeEventArgs> changes = new List<ChangeEventArgs>();

        public ModelTests()
        {
            project = JaltaLorApp.Program.OpenProject(true);
            project.OnDeviceChanged += (device, e) => changes.Add(e);
        }

        /// <summary>
        /// Device 0 is the logic module; channel 0 of its application holds the gate parameters
        /// that the tests below cast by index.
        /// </summary>
        Device LogicModule { get { return project.Devices[0]; } }
        Parameter[] Gate { get { return LogicModule.Channels[0].Application.Parameters; } }

        [Fact]
        public void AttachingAnAreaOptionPlacesTheModule()
        {
            SubSystem area1 = LogicModule.SubSystems[0], area2 = LogicModule.SubSystems[1];
            Assert.Equal(new[] { "Not used", "Input module", "Bus coupler" }, area1.GetOptionList());
            Assert.False(area1.IsActive);
            Assert.Empty(area1.Children());

            // Option 1 is "Input module", because index 0 of the option list is "Not used".
            area1.AttachOption(1);
            Assert.True(area1.IsActive);
            Assert.Equal(1, area1.OptionIndex);
            Assert.Equal("Input A", area1.AttachedDevice.Channels[0].Name);
            Assert.Same(area1, changes[0].ChangeEventDescription.Parent);
            Assert.Equal(ChangeEventSpecifier.ValueChange, changes[0].ChangeEventDescription.Specifier);

            // one bus coupler in the device
            area1.AttachOption(2);
            // Area 1 now holds the device's only allowed bus coupler, so area 2 refuses option 2
            // but still takes the input module.
            Assert.False(area2.CanAttachOption(2));
            Assert.True(area2.CanAttachOption(1));
        }

        [Fact]
        public void ObjectFlagsAndTheSingleGroupRule()
        {
            CommunicationObject output = LogicModule.Channels[0].Application.CommunicationObjects[2];
            // The output starts as a single-group object, so it accepts one association until its
            // flags change.
            Assert.True(CommunicationObject.IsSingleGroupObject(output.CommunicationEnable, output.TransmitEnable, output.ResponseUpdateEnable, output.WriteEnable));
            Address root = new Address(true) { Parent = project };
            // Two different numbers give two separate addresses to drop on.
            Address first = root.CreateNewChildAddress("", false, 1);
            Address second = root.CreateNewChildAddress("", false, 2);
            Assert.True(output.CanDrop(first, DropAction.Copy));
            output.Drop(first, DropAction.Copy);
            Assert.Single(output.Associations);
            Assert.Equal(ChangeEventSpecifier.Other, changes[0].ChangeEventDescription.Specifier);
            // With one association in place, a second drop is refused on the same address and on a
            // different one.
            Assert.False(output.CanDrop(first, DropAction.Copy));
            Assert.False(output.CanDrop(second, DropAction.Copy));

            // Enabling write makes the object no longer single-group, which lifts the one-address
            // limit.
            output.WriteEnable = true;
            Assert.True(output.CanDrop(second, DropAction.Copy));
        }

        [Fact]
        public void EachParameterKindTakesItsValuesAndRefusesOthers()
        {
            EnumParameter function = (EnumParameter)Gate[0];
            function.Value = 2;
            Assert.Equal("XOR", function.StringValue);
            Assert.Equal(2, function.OptionIndex);
            // Index 2 ("XOR") is the last option, so 3 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => function.Value = 3);

            FloatParameter threshold = (FloatParameter)Gate[2];
            Assert.Equal(20.5f, threshold.FloatValue);
            threshold.FloatValue = -50;
            Assert.Throws<ArgumentOutOfRangeException>(() => threshold.FloatValue = 100.5f);

            SignedParameter offset = (SignedParameter)Gate[3];
            offset.Value = -7;
            Assert.Equal(-7, offset.Value);
            Assert.Throws<ArgumentOutOfRangeException>(() => offset.Value = 101);

            StringParameter label = (StringParameter)Gate[5];
            Assert.Equal("Text", label.StringValue);
            label.StringValue = "Hall";
            Assert.Equal("Hall", label.StringValue);
            Assert.Throws<ArgumentOutOfRangeException>(() => label.StringValue = "Staircase");

            TimeParameter delay = (TimeParameter)Gate[6];
            Assert.Equal("01:30", delay.StringValue);
            delay.StringValue = "02:15";
            // 02:15 is held as 2 × 60 + 15 = 135.
            Assert.Equal(135, delay.Value);
            // 75 minutes is not a valid minute field, so the check fails.
            Assert.False(delay.CheckValue("1:75", false));

            FreeTimerParameter duration = (FreeTimerParameter)Gate[7];
            Assert.Equal("00:30", duration.StringValue);
            Assert.True(duration.CheckValue("10:05", false));
            // 10:05 passes the check but is stored as 10:00, a value the timer can hold.
            duration.StringValue = "10:05";
            Assert.Equal("10:00", duration.StringValue);
            Assert.True(duration.CheckCalculatedValue("10:05"));
            Assert.False(duration.CheckValue("99:59:00", false));
            // The format string carries its range as "[low ... high]". Splitting on the brackets
            // and then on " ... " gives the two ends, and both must be accepted.
            string[] ends = duration.FormatString.Split('[', ']')[1].Split(new[] { " ... " }, StringSplitOptions.None);
            Assert.True(duration.CheckValue(ends[0], false) && duration.CheckValue(ends[1], false));
            // Six accepted writes are counted here: function, threshold, offset, label, delay and
            // duration. The refused writes raise no change event.
            Assert.Equal(6, changes.Count);
        }

        [Fact]
        public void MatrixColumnsAreCopiedAndReset()
        {
            Parameter matrix = LogicModule.Channels[1].Application.Parameters[0];
            Assert.Equal(ParameterType.Matrix, matrix.ParameterType);
            Assert.Equal(AppType.SceneMatrix, matrix.InternalApplicationType);
            Parameter scene1 = matrix.Parameters[1], scene2 = matrix.Parameters[2];
            scene1.Parameters[0].Value = 1;
            scene1.Parameters[1].Value = 40;

            scene2.CopyParameterValues(scene1);
            Assert.Equal(1, scene2.Parameters[0].Value);
            Assert.Equal(40, scene2.Parameters[1].Value);

            // Reset gives the defaults 0 and 100. Scene 1 keeps its 1, so the copy above did not
            // share storage.
            scene2.ResetParameters();
            Assert.Equal(0, scene2.Parameters[0].Value);
            Assert.Equal(100, scene2.Parameters[1].Value);
            Assert.Equal(1, scene1.Parameters[0].Value);
        }
    }
}
