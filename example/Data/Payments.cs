using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>Reference data of the payments: the shop's payment service and the methods its gateway offers in a country.</summary>
        static partial void FillPayments(MemoryDatabase db)
        {
            // The owner's PayU service for the Czech Republic (payment orders name it by IDPaymentService 1).
            Row(db, "PaymentService", ("IDPaymentService", 1), ("IDOwner", IDOwner), ("Code", "PAYU-CZ"), ("Name", "PayU CZ"), ("IDCountry", 53),
                ("NotifyUrl", "https://shop.example/payu/notify"));

            // The gateway's methods in CZ as the service sees them: provider data (code, name, limits, enabled by the
            // provider) with the service's own choice (enabled by the service, sort order).
            foreach (var (id, code, name, min, max, byProvider, byService, sort) in new[]
            {
                (1, "c", "Card", decimal.MinValue, decimal.MinValue, true, true, (short)10),
                (2, "bt", "Bank transfer", 1m, 999999m, true, true, (short)20),
                (3, "ap", "Apple Pay", decimal.MinValue, 5000m, true, false, (short)0),
                (4, "ai", "Instalments", 3000m, 50000m, false, false, (short)0),
            })
            {
                Row(db, "PaymentServiceMethod", ("IDPaymentServiceMethod", id), ("IDPaymentService", 1), ("IDCountry", 53), ("IDPaymentMethod", id),
                    ("IDPaymentProvider", 1), ("Code", code), ("Name", name), ("MinValue", min), ("MaxValue", max), ("ImageUrl", "https://static.example/" + code + ".png"),
                    ("EnabledByProvider", byProvider), ("EnabledByService", byService), ("SortOrder", sort));
            }
        }
    }
}
