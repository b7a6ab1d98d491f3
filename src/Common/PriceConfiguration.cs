/*
 * Defines dial types on the framework's dial base classes: PaymentTypeDial holds PaymentTypeEntry
 * rows fetched by code, and PriceRoundDialEntry is a rule for rounding prices inside a band. The
 * entry types register their properties in static constructors, expose them through getters only,
 * and are built from a DataMap by their internal Get factories. IsValid decides whether a price
 * lies in the rule's half-open band and, for method 20, whether its trailing digits match
 * ResolutionExpr. Round then either rounds to a step (method 10) or forces a fixed digit ending
 * (method 20).
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
    [Serializable]
    public class PaymentTypeEntry : DialEntryBase<PaymentTypeEntry>
    {
        static PaymentTypeEntry()
        {
            IDStateProperty = RegisterProperty<int>(p => p.IDState);
            DaysProperty = RegisterProperty<int>(p => p.Days);
        }

        private static IPropertyInfo<int> IDStateProperty;
        public int IDState
        {
            get { return ReadProperty<int>(IDStateProperty); }
        }
        private static IPropertyInfo<int> DaysProperty;
        public int Days
        {
            get { return ReadProperty<int>(DaysProperty); }
        }

        internal static PaymentTypeEntry New()
        { return new PaymentTypeEntry(); }

        internal static PaymentTypeEntry Get(DataMap map)
        { return new PaymentTypeEntry(map); }

        protected PaymentTypeEntry() { }
        protected PaymentTypeEntry(DataMap map) : base(map) { }
        protected PaymentTypeEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class PaymentTypeDial : DialBase<PaymentTypeDial, PaymentTypeEntry>
    {
        /// <summary>
        /// The new entry is added to this dial before it is returned, so the caller edits an entry
        /// that is already in the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            PaymentTypeEntry item = PaymentTypeEntry.New();
            Add(item);
            return item;
        }

        public static PaymentTypeDial Get(string code)
        {
            // On the server the dial is fetched in process; anywhere else the same Criteria goes
            // through DataPortal.Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PaymentTypeDial();
                result.Fetch(new Criteria(code));
                return result;
            }
            else
                return DataPortal.Fetch<PaymentTypeDial>(new Criteria(code));
        }

        protected PaymentTypeDial() { }
        protected PaymentTypeDial(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        protected override Func<DataMap, PaymentTypeEntry> GetGetChildMethod()
        {
            return PaymentTypeEntry.Get;
        }
    }

    [Serializable]
    public class PriceRoundDialEntry : DialEntryBase<PriceRoundDialEntry>
    {
        static PriceRoundDialEntry()
        {
            IDPriceRoundRoleProperty = RegisterProperty<int>(p => p.IDPriceRoundRole);
            IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
            IDRoundMethodProperty = RegisterProperty<int>(p => p.IDRoundMethod);
            PriceFromProperty = RegisterProperty<decimal>(p => p.PriceFrom);
            PriceToProperty = RegisterProperty<decimal>(p => p.PriceTo);
            ResolutionExprProperty = RegisterProperty<string>(p => p.ResolutionExpr);
            ResultExprProperty = RegisterProperty<string>(p => p.ResultExpr);
            SortProperty = RegisterProperty<int>(p => p.Sort);
        }

        private static IPropertyInfo<int> IDPriceRoundRoleProperty;

        public int IDPriceRoundRole
        {
            get { return ReadProperty<int>(IDPriceRoundRoleProperty); }
        }

        private static IPropertyInfo<int> IDCurrencyProperty;

        public int IDCurrency
        {
            get { return ReadProperty<int>(IDCurrencyProperty); }
        }

        private static IPropertyInfo<int> IDRoundMethodProperty;

        public int IDRoundMethod
        {
            get { return ReadProperty<int>(IDRoundMethodProperty); }
        }

        private static IPropertyInfo<decimal> PriceFromProperty;

        public decimal PriceFrom
        {
            get { return ReadProperty<decimal>(PriceFromProperty); }
        }

        private static IPropertyInfo<decimal> PriceToProperty;

        public decimal PriceTo
        {
            get { return ReadProperty<decimal>(PriceToProperty); }
        }

        private static IPropertyInfo<string> ResolutionExprProperty;

        public string ResolutionExpr
        {
            get { return ReadProperty<string>(ResolutionExprProperty); }
        }

        private static IPropertyInfo<string> ResultExprProperty;

        public string ResultExpr
        {
            get { return ReadProperty<string>(ResultExprProperty); }
        }

        private static IPropertyInfo<int> SortProperty;

        public int Sort
        {
            get { return ReadProperty(SortProperty); }
        }

        internal static PriceRoundDialEntry New()
        {
            return new PriceRoundDialEntry();
        }

        internal static PriceRoundDialEntry Get(DataMap map)
        {
            return new PriceRoundDialEntry(map);
        }

        private PriceRoundDialEntry() { }

        private PriceRoundDialEntry(DataMap map) : base(map) { }

        private PriceRoundDialEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        
        /// <summary>
        /// The band includes PriceFrom and excludes PriceTo, so with a band of 100 to 1000 a price
        /// of 1000 is rejected. Method 10 accepts any price in the band, method 20 also needs
        /// CheckResolutionExpr, and any other method id returns false.
        /// </summary>
        internal bool IsValid(decimal price)
        {
            if ((this.PriceFrom <= price) && (this.PriceTo > price))
            {
                switch (this.IDRoundMethod)
                {
                    case 10:
                        return true;
                    case 20:
                        return CheckResolutionExpr(price);
                    default:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike IsValid, an unknown method id throws here instead of returning false.
        /// </summary>
        internal decimal Round(decimal price)
        {
            switch (this.IDRoundMethod)
            {
                case 10:
                    return RoundMath(price);
                case 20:
                    return RoundHandsome(price);
                default:
                    throw new Exception("Unknown round method");
            }
        }

        /// <summary>
        /// ResultExpr holds the step, written with a comma as decimal separator. With "0,5" and
        /// price 12.3, 12.3 / 0.5 = 24.6 rounds to 25, giving 12.5; a tie such as 12.25 goes away
        /// from zero, also to 12.5. A zero step makes the division throw.
        /// </summary>
        private decimal RoundMath(decimal price)
        {
            var provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ",";
            decimal roundValue = Convert.ToDecimal(this.ResultExpr, provider);
            return Math.Round(price / roundValue, 0, MidpointRounding.AwayFromZero) * roundValue;
        }

        /// <summary>
        /// Here ResultExpr is a digit ending and a direction separated by a space, such as "99 up";
        /// the direction must be exactly "up" or "down".
        /// </summary>
        private decimal RoundHandsome(decimal price)
        {
            string value;
            string direction;
            ParseResult(out value, out direction);
            switch (direction)
            {
                case "up":
                    return RoundHandsomeUp(price, value);
                case "down":
                    return RoundHandsomeDown(price, value);
                default:
                    throw new Exception("Unknown direction in result expression");
            }
        }

        /// <summary>
        /// Replaces the last value.Length digits with value, staying in the current block of
        /// 10^length when the price's ending is at or below value and moving to the next block
        /// otherwise. With value "49", price 1250 has ending 50 and gives (12 + 1) * 100 + 49 =
        /// 1349; price 1230 gives 1249.
        /// </summary>
        private decimal RoundHandsomeUp(decimal price, string value)
        {
            // PadLeft keeps short prices usable: price 7 with a two-digit value becomes "07", so
            // the Substring start is not negative.
            string priceString = Math.Floor(price).ToString("g0").PadLeft(value.Length, '0');
            int multiplier = (int)Math.Pow(10, value.Length);
            decimal roundValue = Convert.ToDecimal(value);
            if (Convert.ToInt32(priceString.Substring(priceString.Length - value.Length)) <= Convert.ToInt32(value))
                return Math.Floor(price / multiplier) * multiplier + roundValue;
            else
                return ((Math.Floor(price / multiplier)) + 1) * multiplier + roundValue;
        }

        /// <summary>
        /// Moves to the previous block when the ending is below value. With value "90", price 1234
        /// has ending 34 and gives (12 - 1) * 100 + 90 = 1190, while 1295 gives 1290.
        /// </summary>
        private decimal RoundHandsomeDown(decimal price, string value)
        {
            string priceString = Math.Floor(price).ToString("g0").PadLeft(value.Length, '0');
            int multiplier = (int)Math.Pow(10, value.Length);
            decimal roundValue = Convert.ToDecimal(value);
            if (Convert.ToInt32(priceString.Substring(priceString.Length - value.Length)) < Convert.ToInt32(value))
                return (Math.Floor(price / multiplier) - 1) * multiplier + roundValue;
            else
                return Math.Floor(price / multiplier) * multiplier + roundValue;
        }

        /// <summary>
        /// Compares the price's last whole digits with the inclusive range in ResolutionExpr. With
        /// "50-99", price 1275.40 floors to 1275, and its ending 75 lies in 50..99, so the check
        /// passes.
        /// </summary>
        private bool CheckResolutionExpr(decimal price)
        {
            int resolutionFrom;
            int resolutionTo;
            int resolutionLength;
            ParseResolution(out resolutionFrom, out resolutionTo, out resolutionLength);
            string priceString = Math.Floor(price).ToString("g0").PadLeft(resolutionLength, '0');
            int expressionValue = Convert.ToInt32(priceString.Substring(priceString.Length - resolutionLength));
            return (expressionValue >= resolutionFrom) && (expressionValue <= resolutionTo);
        }

        private void ParseResolution(out int resolutionFrom, out int resolutionTo, out int resolutionLength)
        {
            var splitString = new List<string>(this.ResolutionExpr.Split('-'));
            // The width is the longer bound, so "0-99" still compares two digits; a text without
            // '-' makes splitString[1] throw.
            resolutionLength = Math.Max(splitString[0].Length, splitString[1].Length);
            resolutionFrom = Convert.ToInt32(splitString[0]);
            resolutionTo = Convert.ToInt32(splitString[1]);
        }

        private void ParseResult(out string value, out string direction)
        {
            // Without a space, splitted[1] throws; a doubled space leaves an empty direction,
            // which RoundHandsome rejects.
            List<string> splitted = new List<string>(this.ResultExpr.Split(' '));
            value = splitted[0];
            direction = splitted[1];
        }
    }
}
