namespace BRATEREX.Library.B2B
{
    /// <summary>
    /// A B2B task as seen by callers that know only the interface (implemented by
    /// VELVITO.Library.B2B.B2BTask).
    /// </summary>
    public interface IB2BTask
    {
    }

    /// <summary>
    /// Loads a B2B task by its id (implemented by VELVITO.Library.B2B.B2BTaskFetcher).
    /// </summary>
    public interface IB2BTaskFetcher
    {
        IB2BTask Fetch(int idB2BTask);
    }
}
