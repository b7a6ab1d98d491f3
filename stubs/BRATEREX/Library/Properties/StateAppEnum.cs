// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// State of a catalogue item (Item.IDState). A new item waits for approval after its first save.
    /// </summary>
    public enum StateAppEnum
    {
        New = 1,
        WaitingStnd = 2,
        Delete = 3
    }
}
