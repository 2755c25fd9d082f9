/*
 * Each value is a separate bit, so supported messages combine with bitwise OR.
 */
namespace PluginInterface
{
    public enum StandardMessage : byte
    {
        None = 0, Cut = 1, Copy = 2, Paste = 4, Undo = 8, Redo = 16, SelectAll = 32
    }
}
