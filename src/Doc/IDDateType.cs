namespace VELVITO.Library.Doc
{
    /// <summary>
    /// The date type of the document date under the name DocEdit uses; see <see cref="DateType"/>.
    /// </summary>
    public static class IDDateType
    {
        public const int Doc = DateType.Document;
    }
}
