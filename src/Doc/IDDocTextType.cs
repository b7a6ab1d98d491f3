namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Document text types (DocText.IDTextType, dial "DocTextTypeX"); 10030 is the XML data text of
    /// Sale/OrderOut.cs.
    /// </summary>
    public static class IDDocTextType
    {
        /// <summary>The document note (DocEdit.DocNote).</summary>
        public const int Note = 10010;
        /// <summary>The internal note (DocEdit.DocNoteInternal).</summary>
        public const int NoteInternal = 10020;
    }
}
