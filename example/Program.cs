using System;
using AvalancheX.Components;
using VELVITO.Library.B2B;
using VELVITO.Library.Common;
using VELVITO.Library.Tax;

namespace VELVITO.Example
{
    /// <summary>Starts the library as a host would and runs a few of its jobs, printing each result.</summary>
    public static class Program
    {
        public static int Main()
        {
            Host.Start();

            // C-18: numbers between bases (ticket numbers are base 36).
            Console.WriteLine($"C-18  123456 in base 36 = {NumericalSystemConverter.FromDecimal(123456, 36)}; back = {NumericalSystemConverter.ToDecimal(NumericalSystemConverter.FromDecimal(123456, 36), 36)}");

            // C-12: a salted password hash.
            var hash = HashAlgo.Get("HashAlgoX").GetEntry("ID", 40);
            Console.WriteLine($"C-12  SHA-256 of 'secret' with salt 00FF = {hash.GetHash("secret", "00FF")}");

            // B2B-1: a B2B task with values, saved and read back.
            B2BTask task = B2BTask.New(1, 1);
            task.B2BTaskValueCollection.AddOrUpdate("ORDERNO", "ORD-2026-001");
            task = task.Save();
            task.UpdateTaskState("PROCESSING");
            task.Process();
            B2BTask fetched = B2BTask.Get(task.IDB2BTask);
            Console.WriteLine($"B2B-1 task {fetched.IDB2BTask} processed: state {fetched.IDB2BTaskState}, caption '{fetched.Caption}', values: {fetched.B2BTaskValueCollection.Count}");

            // C-17: VAT added with the currency's rounding.
            Console.WriteLine($"C-17  1000 CZK + 21 % VAT = {BusinessCalc.AddVAT(1000m, 0.21m, 1)}; margin of 121 over purchase 80 = {BusinessCalc.SalePricePurchasePricePerc(121m, 80m, 0.21m)} %");

            // TX-1: an amount converted at the owner's rate of the day.
            CurrencyRateCalc rate = CurrencyRateCalc.Execute(20, 1, 2, DateTimeSupport.CESTToday);
            Console.WriteLine($"TX-1  250 CZK = {rate.Calculate(250m)} EUR at {rate.Rate} per {rate.Quantity}");

            // C-1: ticket numbers.
            Console.WriteLine($"C-1   ticket 1234 has number {Ticket.GetTicketNumberFromID(1234)}");
            return 0;
        }
    }
}
