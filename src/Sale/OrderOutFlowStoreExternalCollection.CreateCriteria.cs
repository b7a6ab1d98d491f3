namespace VELVITO.Library.Sale
{
    public sealed partial class OrderOutFlowStoreExternalCollection
    {
        private sealed partial class CreateCriteria
        {
            /// <summary>Criteria of the lines of a document for a store and a vehicle (int.MinValue: none).</summary>
            public CreateCriteria(int idDoc, int idStore, int idContactVehicle)
                : base(idDoc: idDoc)
            {
                this.IDStore = idStore;
                this.IDContactVehicle = idContactVehicle;
            }
        }
    }
}
