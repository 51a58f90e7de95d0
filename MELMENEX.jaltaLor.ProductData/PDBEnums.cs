namespace MELMENEX.jaltaLor.PDBEnums
{
    /// <summary>
    /// Kind of a parameter. One parameter's type serves three readers: the value set-up
    /// (V_* names), the image encoders and the parameter views. Names of one meaning share a value.
    /// </summary>
    public enum ParameterType
    {
        None = 0,
        V_ENUM = 1, UnsignedHex = 1, Option = 1,
        V_WORD = 2, SignedDecimal = 2, Integer = 2,
        V_UWORD = 3, UnsignedDecimal = 3, Index = 3,
        V_BYTE = 4, SignedHex = 4, Symbol = 4,
        V_STR = 5, String = 5, ParamName = 5, TextEdit = 5,
        V_FUNCTIONLINK = 6, ManufacturerExtension = 6, Equation = 6,
        V_MATRIX = 7, Matrix = 7,
        V_COL = 8, HeaderLine = 8,
        V_PAGE = 9, Macro = 9,
        Float = 10,
        Timer = 11, TimerTime = 11,
        FreeTimer = 12, Time = 12,
        SystemTimer = 13,
        V_PTR = 14,
        V_ARRAYOFDYN = 15,
        V_VOID = 16,
        Separator = 17,
        Label = 18,
        Invalid = 19,
        ushortvalue = 20,
        longvalue = 21,
        REALValue = 22,
        StringValue = 23,
        Hyperlink = 24,
        PointX = 25,
        PointY = 26,
        BuiltInFunction = 27,
        SymbolSegment = 28,
        Password = 29,
        Color = 30,
        GroupAddress = 31,
        NumericEdit = 32,
        ChannelParameter = 33
    }

    public enum ParameterTypeExtension
    {
        None = 0,
        KNXPin = 1,
        Channel = 2
    }

    public enum AddressAttribute
    {
        None = 0,
        OneBit = 1
    }

    public enum AreaType
    {
        NoneAreaType = 0,
        Actor = 1,
        Applicant = 2,
        Receiver = 3
    }

    /// <summary>
    /// Size of a communication object; the value is the object type byte of the device's table.
    /// </summary>
    public enum ObjectSize : uint
    {
        bit_1 = 0,
        bit_2 = 1,
        bit_3 = 2,
        bit_4 = 3,
        bit_5 = 4,
        bit_6 = 5,
        bit_7 = 6,
        byte_1 = 7,
        byte_2 = 8,
        byte_3 = 9,
        byte_4 = 10,
        byte_6 = 11,
        byte_8 = 12,
        byte_10 = 13,
        byte_14 = 14,
        custom = 0xFFFFFFFF
    }

    /// <summary>
    /// Data type of a communication object or push-button address.
    /// </summary>
    public enum ObjectType
    {
        Switch = 0,
        Dimming = 1,
        Blinds = 2,
        Value = 3,
        Scene = 4
    }

    public enum DropAction
    {
        Copy = 0,
        Reference = 1,
        GroupAddress = 2,
        Automatically = 3
    }

    public enum AppType
    {
        None = 0,
        SceneMatrix = 1,
        TimeSwitchMatrix = 2
    }
}
