/*
 * Builds the product catalog in constructors. Each one calls Initialize, fills Options tables that
 * map resource IDs to stored values, packs DbParameters and CommunicationObjects into
 * Applications, and wraps each Application in a Channel of this product. The logic module also
 * fills its three areas with new instances of the other products, so every LogicModule holds
 * copies of its own.
 */
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductData;

namespace MELMENEX.jaltaLor.ProductDatabase
{
    /// <summary>
    /// The logic module: logic gate and scene channels, and three areas for further modules.
    /// </summary>
    public class LogicModule : Product
    {
        public LogicModule()
        {
            Initialize("LM-4", 1, null, 0x0705, 0, 1, "{321EDAB8-8CA8-4AB2-A1C8-13EF5D93B11B}", null);
            // Option values must fit their parameter's mask: these values 0 to 2 sit under 0x0F at
            // address 0, and the symbols' 0 and 1 sit under 0xFF at address 1.
            Options functions = new Options();
            functions["{E51E0F4B-5A4E-479F-B90B-79C5B50ED64B}"] = 0;
            functions["{9C8CA28C-8763-49A0-978E-6573D5A578B5}"] = 1;
            functions["{562CBC12-F0A3-4121-AE33-8DF7778F02BD}"] = 2;
            Options symbols = new Options();
            symbols["{DA9AE353-6F3D-41B9-8829-902453AE607D}"] = 0;
            symbols["{2A0D8D5C-4957-4D08-BE01-DED407D03D77}"] = 1;
            // These are the free timer's time bases in milliseconds; its value keeps the factor in
            // the low byte (0xFF) and the range index from bit 8 up. Factor 30 on the 1000 base
            // gives the 30000 ms default. Factors 1 to 255 reach 255 × 60000 = 15300000 ms, which
            // is above the 5999000 ms maximum (99:59 in mm:ss); the 100 ms minimum is shown
            // rounded up to 00:01.
            Options ranges = new Options();
            ranges["{F9EECF98-69CC-4D8A-85E8-F2DBC240CFAA}"] = 100;
            ranges["{D6D01543-6F0A-4BE6-B47C-597D1C87B331}"] = 1000;
            ranges["{AB890748-9561-4E59-8FDE-28C64FAB70B9}"] = 60000;
            // Addresses run back to back: bytes 0, 1, 2-3 for the float, 4, 5, 6-25 for the
            // string, 26-27 for the timer and 28-29 for the free timer, so resizing one parameter
            // shifts all that follow it. DbParameter.InitValue keeps the 20.5f and 90L defaults
            // unchanged. Objects 0 and 1 may be written; object 2 is read and transmitted.
            Application gate = new Application("{3B954CD9-6D5E-4B59-B6BB-AAB9F38E9A96}", new Parameter[] {
                new DbParameter(0, 1, 0x0F, 0, 0, ParameterType.Option, new EnumVariable(functions), "{D82BDD51-16A0-4DF2-ADB3-643CF264A6D3}"),
                new DbParameter(1, 1, 0xFF, 0, 0, ParameterType.Symbol, new EnumVariable(symbols), "{2E39B620-9B21-4299-B7FE-3A1C60B5C746}"),
                new DbParameter(2, 2, 0, 0, 20.5f, ParameterType.Float, new FloatVariable(-50, 100), "{2BD9B099-44A9-4701-83F7-E36094FF81B8}"),
                new DbParameter(4, 1, 0xFF, 0, 0, ParameterType.Integer, new FloatVariable(-100, 100), "{6B732032-1B05-4FBD-BB42-3AF0A75D8AB2}"),
                new DbParameter(5, 1, 0xFF, 0, 1, ParameterType.Index, new UnsignedVariable(0, 100, 1), "{3059B6F1-1DB8-417A-89C6-A162CF2C0A1E}"),
                new DbParameter(6, 20, 0, 0, null, ParameterType.String, null, "{2AD0F3CC-9F40-464D-A6F7-F13607FFC545}"),
                new DbParameter(26, 2, 0, 0, 90L, ParameterType.Timer, null, "{CF32A8B9-1B75-485F-9C55-1890067A73AA}"),
                new DbFreeTimer(28, 0xFF, 8, 30000, ranges, 1, 255, new FreeTimerVariable(100, 5999000, 100, "m"), "{DC480A0E-39B1-47A1-84CF-67338C9DDE5C}")
            }, new CommunicationObject[] {
                new CommunicationObject(0, ObjectSize.bit_1, ObjectType.Switch, 3, "{D4E3B371-5A85-4C6D-8874-D87A7EE9E621}") { CommunicationEnable = true, WriteEnable = true },
                new CommunicationObject(1, ObjectSize.bit_1, ObjectType.Switch, 3, "{9F386033-16D1-4E51-A870-D993D43F6C9C}") { CommunicationEnable = true, WriteEnable = true },
                new CommunicationObject(2, ObjectSize.bit_1, ObjectType.Switch, 3, "{8222A5E3-6FCA-4399-A603-B589C79BC540}") { CommunicationEnable = true, ReadEnable = true, TransmitEnable = true }
            });
            // The matrix parameter takes no bytes itself. Its four columns sit at addresses 0, 2,
            // 4 and 6 with two bytes each, so it fills bytes 0 to 7.
            Application scenes = new Application("{D6CF955E-34A2-4D89-BE10-DB8C47D2EBE3}", new Parameter[] {
                new DbParameter(0, 0, 0, 0, null, ParameterType.Matrix, null, "{D6CF955E-34A2-4D89-BE10-DB8C47D2EBE3}",
                    SceneColumn(0, "{8222A5E3-6FCA-4399-A603-B589C79BC540}"), SceneColumn(2, "{99B46B6A-15B4-432B-9B15-F5CA3B626A47}"), SceneColumn(4, "{2E04B224-3395-4C9A-9730-B52F9F9B9461}"), SceneColumn(6, "{7BA3D398-E807-46C5-97B4-9B72F0DAA9D3}"))
            }, new CommunicationObject[] {
                new CommunicationObject(0, ObjectSize.byte_1, ObjectType.Scene, 3, "{C4E5E383-977A-4110-B9D6-C93D4B4A22C3}") { CommunicationEnable = true, WriteEnable = true }
            });
            // FunctionCode and AppType are not constructor arguments, so they are set afterwards.
            // The gate, scenes and input module use codes 1, 2 and 3.
            gate.FunctionCode = 1;
            scenes.AppType = AppType.SceneMatrix;
            scenes.FunctionCode = 2;
            channels = new Channel[] { new Channel(this, gate, "{1F1B7ADD-C14C-43BD-B354-DEC5F327D85E}"), new Channel(this, scenes, "{D6CF955E-34A2-4D89-BE10-DB8C47D2EBE3}") };
            // EmptyArea is first in every area's list. Areas 1 and 2 share this one array and are
            // Receiver areas; area 3 offers only an empty area or an extension module, and it
            // alone has a PartnerInArea entry.
            Product[] options = { new EmptyArea(), new InputModule(), new BusCoupler() };
            subSystems = new SubSystem[] {
                new SubSystem(1, options, null, "{E12B0282-5A61-4AE4-A219-96C9045D0474}", null, AreaType.Receiver),
                new SubSystem(2, options, null, "{49154596-BE54-41F6-803F-F6E3EF72BA41}", null, AreaType.Receiver),
                new SubSystem(3, new Product[] { new EmptyArea(), new ExtensionModule() },
                    new PartnerInArea[] { new PartnerInArea(new ExtensionModule(), 1, new InputModule(), true) }, "{C93F5E7C-CD07-498B-8F49-5D9B0B144460}", null, AreaType.NoneAreaType)
            };
        }

        /// <summary>
        /// A column of the scene matrix: the output's state (off, on or left unchanged) and
        /// brightness, outside the scenes in column 0 (beside the names), else in one scene.
        /// </summary>
        static Parameter SceneColumn(uint address, string nameResourceID)
        {
            // Stored values 0 to 2 fit the column's 0x03 mask.
            Options states = new Options();
            states["{0A04911E-CB8D-4A45-A027-5144CC62303A}"] = 0;
            states["{A238933F-F49F-4F7E-89C1-B858AA4DE482}"] = 1;
            states["{6D3C8E1F-2B47-4A95-9E0C-7F1A5B2D8C43}"] = 2;
            // The header line holds no bytes. The state sits at address and the brightness at
            // address + 1, defaulting to 100 within 0 to 100, so SceneColumn(4, ...) places them
            // at bytes 4 and 5.
            return new DbParameter(0, 0, 0, 0, null, ParameterType.HeaderLine, null, nameResourceID,
                new DbParameter(address, 1, 0x03, 0, 0, ParameterType.Option, new EnumVariable(states), "{421828E6-4365-4EF8-985B-2EC8C1A24E64}"),
                new DbParameter(address + 1, 1, 0xFF, 0, 100, ParameterType.Index, new UnsignedVariable(0, 100, 1), "{496EA5DF-07F9-40E7-9C38-9CDF2F7DAE09}"));
        }
    }

    /// <summary>
    /// An area left empty: the first option of every area.
    /// </summary>
    public class EmptyArea : Product
    {
        public EmptyArea()
        {
            // Nothing is set up beyond Initialize, and no channels are assigned.
            Initialize("-", 1, null, 0, 0, 0, "{9F70D37C-69A3-4E9E-85F1-6165B3465884}", null);
        }
    }

    /// <summary>
    /// An input module with one binary input.
    /// </summary>
    public class InputModule : Product
    {
        public InputModule()
        {
            Initialize("IM-2", 1, null, 0, 0, 2, "{293033F0-4C9B-45E4-9778-D73967BF11FB}", null);
            // Values 0 and 1 fit under mask 0x03 at address 0, and the one object can be read and
            // transmitted.
            Options kinds = new Options();
            kinds["{E10FF276-61B4-48BD-812B-C807E5A323EF}"] = 0;
            kinds["{8599C5D1-8EEF-42BF-9A40-BC65F87D9DC0}"] = 1;
            Application input = new Application("{49583A57-4FCD-48E3-A44B-0CF82ED29FBC}", new Parameter[] {
                new DbParameter(0, 1, 0x03, 0, 0, ParameterType.Option, new EnumVariable(kinds), "{123B31A0-5DD2-4216-B4D7-B4FAC2A18A03}")
            }, new CommunicationObject[] {
                new CommunicationObject(0, ObjectSize.bit_1, ObjectType.Switch, 3, "{88302929-C002-48BF-8DAA-FF037759A26C}") { CommunicationEnable = true, TransmitEnable = true, ReadEnable = true }
            });
            input.FunctionCode = 3;
            channels = new Channel[] { new Channel(this, input, "{A19F97B3-E081-48E5-AA96-6A51DCDBDD00}") };
        }
    }

    /// <summary>
    /// An extension module, placed only beside an input module in area 1.
    /// </summary>
    public class ExtensionModule : Product
    {
        public ExtensionModule()
        {
            // Like EmptyArea, it assigns no channels.
            Initialize("EM-1", 1, null, 0, 0, 3, "{87128A80-CA7F-4CD0-976A-B6EA59444CD6}", null);
        }
    }

    /// <summary>
    /// The bus coupler: a BAU, only one per device.
    /// </summary>
    public class BusCoupler : Product
    {
        public BusCoupler()
        {
            Initialize("BC-1", 1, null, 0, 0, 4, "{15668040-D398-4E04-A923-C72D15460B3B}", null);
        }

        /// <summary>
        /// This is the only product here that reports itself as a BAU.
        /// </summary>
        public override bool IsBAU
        {
            get { return true; }
        }
    }

    /// <summary>
    /// The general functions of the project: a special product.
    /// </summary>
    public class GeneralFunction : Product
    {
        public GeneralFunction()
        {
            Initialize("GF", 1, null, 0, 0, 0, "{57A5FFB9-01D9-43D7-B27B-0B05F4354B24}", null);
            // InitialTypes hands this product out through GetGeneralFunction, separately from the
            // GetProducts list.
            SpecialProduct = true;
            // Values 0 and 1 use the single bit that mask 0x01 leaves at address 0.
            Options modes = new Options();
            modes["{D076EC29-0653-4746-B20B-EDADE0BD4C83}"] = 0;
            modes["{1582BDF8-F30D-4A65-BF13-3FAE61AE4AE3}"] = 1;
            Application central = new Application("{025BB516-E925-414F-B314-E3FE65923333}", new Parameter[] {
                new DbParameter(0, 1, 0x01, 0, 0, ParameterType.Option, new EnumVariable(modes), "{FA09DBCE-7D65-4C44-95A3-973A0361A04E}")
            }, new CommunicationObject[] {
                new CommunicationObject(0, ObjectSize.bit_1, ObjectType.Switch, 3, "{8DAF6614-0FE3-43CA-A329-854E50A6E7BC}") { CommunicationEnable = true, WriteEnable = true }
            });
            channels = new Channel[] { new Channel(this, central, "{D3C6AF41-8647-46DA-B4E5-38D135EB20E3}") };
        }
    }
}
