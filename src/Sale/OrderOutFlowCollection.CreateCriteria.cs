namespace VELVITO.Library.Sale
{
    public sealed partial class OrderOutFlowCollection
    {
        private new sealed partial class CreateCriteria
        {
            /// <summary>Criteria of all lines of an existing document, for a store.</summary>
            public CreateCriteria(int idDoc, int idStore)
                : this(idDoc, null, idStore)
            { }

            /// <summary>
            /// Criteria of the lines of an existing document, for a store; only the given lines
            /// when <paramref name="idFlowList"/> is set. No attribute is preset.
            /// </summary>
            public CreateCriteria(int idDoc, int[] idFlowList, int idStore)
                : base(idDoc: idDoc, idFlowList: idFlowList)
            {
                this.IDStore = idStore;
                this.IDAttribute = int.MinValue;
            }
        }
    }
}
