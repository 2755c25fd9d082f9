namespace SerzTools.SerzStream
{
    /// <summary>
    /// Type bytes that follow a 0xFF marker; SaveDataNew methods write these same values as literal
    /// numbers.
    /// </summary>
    public enum SerzStreamElementType : byte
    {
        OpenElement = 0x50,
        CloseElement = 0x70,
        DataElement = 0x56,
        DBlob = 0x42,
        DNil = 0x4E,
        unk43 = 0x43 
    }
}
