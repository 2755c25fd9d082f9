namespace SerzTools.SerzStream
{
    /// <summary>
    /// Type bytes that follow a 0xFF marker; the SaveDataNew methods write these same values.
    /// </summary>
    public enum SerzStreamElementType : byte
    {
        /// <summary>
        /// Element opener ("P")
        /// </summary>
        OpenElement = 0x50,
        /// <summary>
        /// Element closer ("p")
        /// </summary>
        CloseElement = 0x70,
        /// <summary>
        /// Element data ("V")
        /// </summary>
        DataElement = 0x56,
        /// <summary>
        /// Data Element: binary data ("B")
        /// </summary>
        DBlob = 0x42,
        /// <summary>
        /// Data Element: null element  ("N")
        /// </summary>
        DNil = 0x4E,
        /// <summary>
        /// Data Element: Unknown01 ("67")
        /// </summary>
        unk43 = 0x43 
    }
}