namespace VELVITO.Library.Item
{
    /// <summary>
    /// Item link types (ItemLinkCollection.IDItemLinkType) that the code singles out.
    /// </summary>
    public enum ItemLinkTypeValue
    {
        /// <summary>Union of the linked items (summaries joined by '|'); with Combine, the pair 70/80 of Item/ItemLink.cs.</summary>
        Concatenation = 70,
        /// <summary>Intersection of the linked items (summaries joined by '&amp;').</summary>
        Combine = 80,
        /// <summary>Ordered links with positions 1-99: the link list of an article (Item/ArticleEdit.cs).</summary>
        Superior_Inferior = 90
    }
}
