using System;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductData;
using MELMENEX.jaltaLor.ProductDatabase;
using Xunit;
using ImageContext = MELMENEX.jaltaLor.ProductData.CreateImageContext;

namespace JaltaLor.Tests.ProductData
{
    public class ProductDataTests
    {
        readonly IInitialTypes database = new InitialTypes();

        public ProductDataTests()
        {
            // Each test gets a freshly initialized database, because xUnit builds a new instance
            // per test.
            database.InitializeProductDB();
        }

        Parameter[] GateParameters(Product logicModule)
        {
            return logicModule.Channels[0].Application.Parameters;
        }

        static ImageContext NewContext()
        {
            ImageContext context = new ImageContext();
            // There are six memory resources. MemoryResourceIndex counts from 1, hence the "- 1"
            // below.
            context.MemResources = new ImageContext.MemoryResource[6];
            for (int i = 0; i < 6; i++)
                context.MemResources[i] = new ImageContext.MemoryResource();
            // AllocParameters later takes its bytes from this channel-parameter segment.
            context.MemResources[(int)ImageContext.MemoryResourceIndex.PeiCode - 1].AddSegment(
                ImageContext.SegmentId.ChannelParameter, true, ImageContext.Affinity.None, 1, 0, -1);
            return context;
        }

        [Fact]
        public void ParameterValueGivesItsImageValue()
        {
            Parameter function = GateParameters(database.InitDeviceConfiguration())[0];
            Assert.Equal(0, Convert.ToInt32(function.ParameterValue));
            function.ParameterValue = 2;
            Assert.Equal(2L, function.ImageValue);
            Parameter count = GateParameters(database.InitDeviceConfiguration())[4];
            Assert.Equal(1u, count.ImageValue);
            // Null gives back the default, 1.
            count.ParameterValue = null;
            Assert.Equal(1L, count.ParameterValue);
        }

        [Fact]
        public void UnsupportedDefaultValueIsRefusedWithItsMessage()
        {
            // Password has no default-value conversion, so reading the value throws, and the
            // message names the type.
            Parameter password = new DbParameter(0, 1, 0xFF, 0, 5, ParameterType.Password, null, null);
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => password.ParameterValue);
            Assert.Contains("Password", e.Message);
        }

        [Fact]
        public void FreeTimerSplitsTimeIntoRangeAndFactor()
        {
            FreeTimer duration = (FreeTimer)GateParameters(database.InitDeviceConfiguration())[7];
            Assert.Equal(0x11E, Convert.ToInt32(duration.ParameterValue));
            ulong time = 250, factor, range;
            // The time is passed by ref and replaced by the nearest value that factor and range
            // can express: 250 becomes 200, with factor 2 and range 0.
            duration.CalculateTime(ref time, duration.Range.Options, 1, 255, out factor, out range);
            Assert.Equal(new ulong[] { 200, 2, 0 }, new[] { time, factor, range });
            time = 99999999;
            // A time beyond every range throws, and the message carries the value.
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(
                () => duration.CalculateTime(ref time, duration.Range.Options, 1, 255, out factor, out range));
            Assert.Contains("99999999", e.Message);
            // An empty option list is an argument error, not an operation error.
            Assert.Throws<ArgumentException>(() => duration.CalculateTime(ref time, new Options(), 1, 255, out factor, out range));
            ulong delta;
            time = 50;
            duration.PreviousStep(ref time, out delta, duration.Range.Options, 1, 255, out factor, out range);
            Assert.Equal(50ul, time);
        }

        [Fact]
        public void CodeDbReadsTheFunctionsOfItsPlatform()
        {
            CodeDb codeDb = new CodeDb(typeof(InitialTypes).Assembly, "LogicModule", "1.0");
            CodeDb.Function scenes = codeDb.GetFunction(2);
            Assert.Equal("U_SceneMatrix", scenes.Name);
            Assert.Equal(0x10, scenes.UsedHeap);
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }, scenes.Code);
            Assert.Null(codeDb.GetFunction(9));
            // The same function number gives null for version 2.0, so functions are read per
            // platform version.
            Assert.Null(new CodeDb(typeof(InitialTypes).Assembly, "LogicModule", "2.0").GetFunction(2));
        }

        [Fact]
        public void ProductsArePlacedByTheirAreaRules()
        {
            Product logicModule = database.InitDeviceConfiguration();
            SubSystem area1 = logicModule.SubSystems[0], area2 = logicModule.SubSystems[1], area3 = logicModule.SubSystems[2];
            // This fills each of the three areas with its first product before the rules are
            // checked.
            for (int i = 0; i < 3; i++)
                logicModule.UsedProducts[i] = logicModule.SubSystems[i].Products[0];
            Assert.True(logicModule.CanAdd(area2, new InputModule()));

            // one bus coupler in the whole device
            logicModule.UsedProducts[0] = new BusCoupler();
            // Area 1 may take a bus coupler again because the coupler it would replace is its own.
            // Area 2 may not.
            Assert.True(logicModule.CanAdd(area1, new BusCoupler()));
            Assert.False(logicModule.CanAdd(area2, new BusCoupler()));

            // the extension module needs its partner, an input module, in area 1
            Assert.False(logicModule.CanAdd(area3, new ExtensionModule()));
            // An empty area, an input module or no product at all in area 1 each let the extension
            // module in. Only the bus coupler blocks it.
            logicModule.UsedProducts[0] = new EmptyArea();
            Assert.True(logicModule.CanAdd(area3, new ExtensionModule()));
            logicModule.UsedProducts[0] = new InputModule();
            Assert.True(logicModule.CanAdd(area3, new ExtensionModule()));
            logicModule.UsedProducts[0] = null;
            Assert.True(logicModule.CanAdd(area3, new ExtensionModule()));

            // Attaching disables the partner product, and detaching enables it again.
            Product partner = area3.PartnerInAreas[0].AttachPartner();
            Assert.True(partner.Disable);
            area3.PartnerInAreas[0].DetachPartner();
            Assert.False(partner.Disable);
            // CheckOption throws where CanAdd would answer false. Area index 9 does not exist.
            Assert.Throws<InvalidOperationException>(() => logicModule.CheckOption(area3, new BusCoupler()));
            Assert.Throws<InvalidOperationException>(() => logicModule.SubSystemIndex(9));
        }

        [Fact]
        public void FloatsAreEncodedInTwoBytesAlikeForBothSigns()
        {
            // 20.5 = 0.01 × 1025 × 2^1. Mantissa 0x401 with exponent 1 placed above it gives
            // 0x0C01. For -273, the value is -27300 / 2^4, giving mantissa -1706 with exponent 4.
            Assert.Equal(new byte[] { 0x0C, 0x01 }, ImageContext.ConvertFloatTo2Bytes(20.5f));
            Assert.Equal(new byte[] { 0xA1, 0x56 }, ImageContext.ConvertFloatTo2Bytes(-273f));
            Assert.Equal(-0x800, ImageContext.Convert2BytesToFloat(ImageContext.ConvertFloatTo2Bytes(-1e9f)));
        }

        [Fact]
        public void ParameterBytesStayInTheirSegmentAndMask()
        {
            ImageContext context = NewContext();
            ImageContext.MemoryResource pei = context.MemResources[(int)ImageContext.MemoryResourceIndex.PeiCode - 1];
            pei.AddSegment(ImageContext.SegmentId.GlobalParameter, true, ImageContext.Affinity.None, 1, 0, -1);
            Parameter text = new DbParameter(0, 8, 0, 0, null, ParameterType.ManufacturerExtension, null, null);
            text.ParameterValue = "A";
            context.CreateStdGlobalParameters(null, 2, new Parameter[] { text }, ChangeHint.Complete());
            byte[] global = pei.GetSegmentById(ImageContext.SegmentId.GlobalParameter).Data;
            Assert.Equal(new byte[] { 0, 0, 0xFE, 0xFF, 0, 0x41, 0, 0 }, new ArraySegment<byte>(global, 0, 8));

            uint word = context.AllocParameters(2);
            // The mask keeps only the low byte: 0x1234 & 0x00FF = 0x34. The word is stored high
            // byte first as {0, 0x34}.
            context.ApplyWordParameter(word, 0x1234, 0x00FF);
            byte[] channel = pei.GetSegmentById(ImageContext.SegmentId.ChannelParameter).Data;
            Assert.Equal(new byte[] { 0, 0x34 }, new ArraySegment<byte>(channel, (int)word, 2));

            Assert.Equal(8u, context.AllocAndSavePtrInParam(ImageContext.MemoryResourceIndex.PeiCode,
                ImageContext.SegmentId.GlobalParameter, 4, word, ImageContext.RelocKind.Abs16M, ChangeHint.Complete()));
        }

        [Fact]
        public void CommunicationObjectsGetTheirTypeAndFlags()
        {
            Product logicModule = database.InitDeviceConfiguration();
            ImageContext context = NewContext();
            Assert.Equal(0u, context.CreateStdCommunicationObjects(logicModule.Channels[0].Application.CommunicationObjects, ChangeHint.Complete()));
            Assert.Equal(3u, context.CreateStdCommunicationObjects(logicModule.Channels[1].Application.CommunicationObjects, ChangeHint.Complete()));
            Assert.Equal(0x17, context.CommObjTable[0].Flags);
            Assert.Equal(0x4F, context.CommObjTable[2].Flags);
            Assert.Equal((byte)ObjectSize.byte_1, context.CommObjTable[3].Type);
        }

        [Fact]
        public void AddressTableSortsExternalBeforeInternalAndMovesTheAssociations()
        {
            ImageContext context = NewContext();
            context.AllocAddrTabEntries(4);
            context.AllocAssocTabEntries(4);
            // The entry at index 1 (0x0101) is marked internal, and each association's connection
            // starts as its own index.
            ushort[] addresses = { 0x0A01, 0x0101, 0x0001, 0x0900 };
            for (ushort i = 0; i < 4; i++)
            {
                context.AddressTable[i].GroupAddress = addresses[i];
                context.AddressTable[i].InternalAddress = i == 1;
                context.AssocTable[i].Connection = i;
            }
            // External addresses sort ascending and come before internal ones, giving 0x0001,
            // 0x0900, 0x0A01 and then 0x0101.
            context.SortAddressTable();
            Assert.Equal(new ushort[] { 0x0001, 0x0900, 0x0A01, 0x0101 }, Array.ConvertAll(context.AddressTable, e => e.GroupAddress));
            // Connections follow their entries: old 0 moves to 2, 1 to 3, 2 to 0 and 3 to 1.
            Assert.Equal(new ushort[] { 2, 3, 0, 1 }, Array.ConvertAll(context.AssocTable, e => e.Connection));
        }
    }
}
