namespace BRATEREX.Library.Core
{
    /// <summary>
    /// Marks an object that can carry object flags (implemented by VELVITO.Library.Doc.Doc);
    /// no member of it is used.
    /// </summary>
    public interface IObjectFlag
    {
    }
}
