using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// The price-rounding rules (dial "PriceRoundValueX"). A rule belongs to one currency and one
    /// rounding role (1011, 2020, 3010-3012, or the role of a price type); rules are tried in Sort
    /// order and the first whose band and method fit the price rounds it. A price that no rule fits
    /// is returned unchanged.
    /// </summary>
    [Serializable]
    public class PriceRoundDial : DialBase<PriceRoundDial, PriceRoundDialEntry>
    {
        /// <summary>
        /// The dial code under which the rules are cached.
        /// </summary>
        private const string DialCode = "PriceRoundValueX";

        /// <summary>
        /// Creates a new entry and adds it to this dial, so the returned entry is already part of
        /// the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            PriceRoundDialEntry item = PriceRoundDialEntry.New();
            Add(item);
            return item;
        }

        /// <summary>
        /// On the server it fetches directly; anywhere else it goes through DataPortal, which runs
        /// the same Fetch on the server side.
        /// </summary>
        public static PriceRoundDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PriceRoundDial();
                result.Fetch(new Criteria(code));
                return result;
            }
            else
                return DataPortal.Fetch<PriceRoundDial>(new Criteria(code));
        }

        /// <summary>
        /// Rounds the value by the currency's rule for the rounding role, read from the cached
        /// dial "PriceRoundValueX".
        /// </summary>
        public static decimal Round(int idCurrency, int idPriceRoundRole, decimal value)
        {
            return GetCachedDial().RoundInst(idCurrency, idPriceRoundRole, value);
        }

        /// <summary>
        /// Rounds the value to the nearest multiple of the resolution, halves away from zero.
        /// Example: 12.345 with 0.01 gives 12.35; 20.05 with 0.1 gives 20.1.
        /// </summary>
        public static decimal Round(decimal value, decimal resolution)
        {
            return Math.Round(value / resolution, 0, MidpointRounding.AwayFromZero) * resolution;
        }

        /// <summary>
        /// Rounds the value up to a multiple of the indivisible amount. Example: 5/12 with 1 gives
        /// 1. An indivisible amount that is not set (decimal.MinValue) or not positive leaves the
        /// value unchanged.
        /// </summary>
        public static decimal Ceiling(decimal value, decimal indivisibleAmount)
        {
            if (indivisibleAmount == decimal.MinValue || indivisibleAmount <= decimal.Zero)
            {
                return value;
            }
            return Math.Ceiling(value / indivisibleAmount) * indivisibleAmount;
        }

        /// <summary>
        /// The first rule (in Sort order) of the rounding role that fits the price, in any
        /// currency; null when none fits. The rule table has no column for the price kind, so
        /// <paramref name="role"/> only names which price (incl. VAT) the rule is asked for.
        /// </summary>
        public static PriceRoundDialEntry GetRule(PriceRoundRoleID role, int idPriceRoundRole, decimal price)
        {
            return GetCachedDial()
                .Where(i => i.IDPriceRoundRole == idPriceRoundRole)
                .OrderBy(i => i.Sort)
                .FirstOrDefault(i => i.IsValid(price));
        }

        /// <summary>
        /// Rounds the value by the first rule (in Sort order) of the currency and rounding role
        /// whose band and method fit it; with no such rule the value is returned unchanged.
        /// </summary>
        public decimal RoundInst(int idCurrency, int idPriceRoundRole, decimal value)
        {
            PriceRoundDialEntry rule = this
                .Where(i => i.IDCurrency == idCurrency && i.IDPriceRoundRole == idPriceRoundRole)
                .OrderBy(i => i.Sort)
                .FirstOrDefault(i => i.IsValid(value));
            return rule == null ? value : rule.Round(value);
        }

        private static PriceRoundDial GetCachedDial()
        {
            return (PriceRoundDial)ToolSupport.GetDial(DialCode);
        }

        protected PriceRoundDial() { }
        protected PriceRoundDial(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        protected override Func<DataMap, PriceRoundDialEntry> GetGetChildMethod()
        {
            return PriceRoundDialEntry.Get;
        }
    }
}
