using System;
using VELVITO.Library.B2B;
using VELVITO.Library.Common;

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
            B2BTask fetched = B2BTask.Get(task.IDB2BTask);
            Console.WriteLine($"B2B-1 task {fetched.IDB2BTask} state {fetched.IDB2BTaskState}, values: {fetched.B2BTaskValueCollection.Count}");
            return 0;
        }
    }
}
