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

            // The gateway's methods per country (provider data: code, name, limits, enabled by the provider), also read as the
            // code list PaymentMethodDialX, and the CZ service's own choices (enabled by the service, sort order).
            Row(db, "DialTable", ("Code", "PaymentMethodDialX"), ("Table", "PaymentMethod"));
            foreach (var (id, country, code, name, min, max, byProvider) in new[]
            {
                (1, 53, "c", "Card", 1m, 100000m, true),
                (2, 53, "bt", "Bank transfer", 1m, 999999m, true),
                (3, 53, "ap", "Apple Pay", decimal.MinValue, 5000m, true),
                (4, 53, "ai", "Instalments", 3000m, 50000m, false),
                (5, 185, "c", "Card", 1m, 100000m, true),
                (6, 185, "gp", "Google Pay", decimal.MinValue, decimal.MinValue, true),
            })
            {
                Row(db, "PaymentMethod", ("IDPaymentMethod", id), ("IDPaymentProvider", 1), ("IDCountry", country), ("Code", code), ("Name", name),
                    ("MinValue", min), ("MaxValue", max), ("ImageUrl", "https://static.example/" + code + ".png"), ("EnabledByProvider", byProvider));
            }
            Row(db, "PaymentServiceMethod", ("IDPaymentServiceMethod", 1), ("IDPaymentService", 1), ("IDPaymentMethod", 1), ("EnabledByService", true), ("SortOrder", (short)10));
            Row(db, "PaymentServiceMethod", ("IDPaymentServiceMethod", 2), ("IDPaymentService", 1), ("IDPaymentMethod", 2), ("EnabledByService", true), ("SortOrder", (short)20));
        }
    }
}
