// Stand-in for the AvalancheX framework (not available): the stock validation rules and their arguments,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.7). Failure texts are plain English.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace AvalancheX.Validation
{
    public static class CommonRules
    {
        public enum RegExPatterns
        {
            Email,
            EMail,
            EmailAddress,
            SimpleEmail,
            /// <summary>One or more addresses separated by ',' or ';'.</summary>
            Emails,
            EMailList,
            /// <summary>An address anywhere in the text, e.g. "Name &lt;a@b.cz&gt;".</summary>
            EmailAddressWithinString,
            Phone,
            PhoneNumber,
            /// <summary>Czech company number (IČO): 8 digits.</summary>
            CZNumID,
            /// <summary>Czech tax number (DIČ): CZ and 8-10 digits.</summary>
            CZNumTax,
            /// <summary>Slovak company number (IČO): 8 digits (6 for old numbers).</summary>
            SKNumID,
            /// <summary>Slovak tax number (DIČ): 10 digits.</summary>
            SKNumTax,
            /// <summary>Slovak VAT number (IČ DPH): SK and 10 digits.</summary>
            SKNumVATSK,
            /// <summary>Czech/Slovak postcode: "123 45" or "12345".</summary>
            IntCode,
            ContactZipGermany
        }

        public enum Operator
        {
            LT,
            GT,
            LessThanOrEqual,
            LessThanOrEqualTo = LessThanOrEqual,
            EqualLessThan = LessThanOrEqual,
            GreaterThanOrEqual,
            GreaterThanOrEqualTo = GreaterThanOrEqual,
            EqualGreaterThan = GreaterThanOrEqual
        }

        public class MaxLengthRuleArgs : DecoratedRuleArgs
        {
            public MaxLengthRuleArgs(IPropertyInfo propertyInfo, int maxLength) : base(propertyInfo)
            {
                MaxLength = maxLength;
                this["MaxLength"] = maxLength;
            }

            public int MaxLength { get; }
        }

        public class MinLengthRuleArgs : DecoratedRuleArgs
        {
            public MinLengthRuleArgs(IPropertyInfo propertyInfo, int minLength) : base(propertyInfo)
            {
                MinLength = minLength;
                this["MinLength"] = minLength;
            }

            public int MinLength { get; }
        }

        public class MinValueRuleArgs<T> : DecoratedRuleArgs
        {
            public MinValueRuleArgs(IPropertyInfo propertyInfo, T minValue) : base(propertyInfo)
            {
                MinValue = minValue;
                this["MinValue"] = minValue;
            }

            public T MinValue { get; }
        }

        public class MaxValueRuleArgs<T> : DecoratedRuleArgs
        {
            public MaxValueRuleArgs(IPropertyInfo propertyInfo, T maxValue) : base(propertyInfo)
            {
                MaxValue = maxValue;
                this["MaxValue"] = maxValue;
            }

            public T MaxValue { get; }
        }

        /// <summary>Compares the property with <see cref="OtherPropertyInfo"/>: property Operator other.</summary>
        public class CompareRuleArgs : RuleArgs
        {
            public CompareRuleArgs(IPropertyInfo propertyInfo, IPropertyInfo otherPropertyInfo, Operator op) : base(propertyInfo)
            {
                OtherPropertyInfo = otherPropertyInfo;
                Operator = op;
            }

            public IPropertyInfo OtherPropertyInfo { get; }
            public Operator Operator { get; }
        }

        public class EanRuleArgs : RuleArgs
        {
            public EanRuleArgs(IPropertyInfo propertyInfo, IPropertyInfo barCodeTypePropertyInfo) : base(propertyInfo)
            {
                BarCodeTypePropertyInfo = barCodeTypePropertyInfo;
            }

            public IPropertyInfo BarCodeTypePropertyInfo { get; }
        }

        public class RegExRuleArgs : RuleArgs
        {
            /// <summary>What a null or empty value gives (the synonyms have equal values).</summary>
            public enum NullResultOptions
            {
                /// <summary>An empty value passes.</summary>
                Success,
                Valid = Success,
                IsValid = Success,
                SuccessResult = Success,
                /// <summary>An empty value fails.</summary>
                Failed,
                FailRule = Failed,
                RuleFalse = Failed,
                /// <summary>An empty value is matched as an empty text.</summary>
                WhatGoesInMustComeOut
            }

            public RegExRuleArgs(IPropertyInfo propertyInfo, RegExPatterns pattern) : this(propertyInfo, pattern, NullResultOptions.Success)
            {
            }

            public RegExRuleArgs(IPropertyInfo propertyInfo, RegExPatterns pattern, NullResultOptions nullResult) : this(propertyInfo, GetPattern(pattern), nullResult)
            {
            }

            public RegExRuleArgs(IPropertyInfo propertyInfo, string pattern) : this(propertyInfo, pattern, NullResultOptions.Success)
            {
            }

            public RegExRuleArgs(IPropertyInfo propertyInfo, string pattern, NullResultOptions nullResult) : base(propertyInfo)
            {
                Regex = new Regex(pattern, RegexOptions.CultureInvariant);
                NullResult = nullResult;
            }

            public Regex Regex { get; }
            public NullResultOptions NullResult { get; }
        }

        private const string EmailPattern = @"[A-Za-z0-9!#$%&'*+/=?^_`{|}~\-]+(?:\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~\-]+)*@(?:[A-Za-z0-9](?:[A-Za-z0-9\-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}";

        /// <summary>The regular expression of a stock pattern.</summary>
        public static string GetPattern(RegExPatterns pattern)
        {
            switch (pattern)
            {
                case RegExPatterns.Email:
                case RegExPatterns.EMail:
                case RegExPatterns.EmailAddress:
                case RegExPatterns.SimpleEmail:
                    return "^" + EmailPattern + "$";
                case RegExPatterns.Emails:
                case RegExPatterns.EMailList:
                    return @"^\s*" + EmailPattern + @"(?:\s*[,;]\s*" + EmailPattern + @")*\s*[,;]?\s*$";
                case RegExPatterns.EmailAddressWithinString:
                    return EmailPattern;
                case RegExPatterns.Phone:
                case RegExPatterns.PhoneNumber:
                    return @"^(?:\+|00)?[0-9](?:[ \-/]?[0-9]){5,14}$";
                case RegExPatterns.CZNumID:
                    return @"^\d{8}$";
                case RegExPatterns.CZNumTax:
                    return @"^CZ\d{8,10}$";
                case RegExPatterns.SKNumID:
                    return @"^(?:\d{6}|\d{8})$";
                case RegExPatterns.SKNumTax:
                    return @"^\d{10}$";
                case RegExPatterns.SKNumVATSK:
                    return @"^SK\d{10}$";
                case RegExPatterns.IntCode:
                    return @"^\d{3} ?\d{2}$";
                case RegExPatterns.ContactZipGermany:
                    return @"^\d{5}$";
                default:
                    throw new ArgumentOutOfRangeException(nameof(pattern));
            }
        }

        /// <summary>Fails when the value is empty: null, a blank string or the type's empty value (EmptyValues).</summary>
        public static RuleResult ValueRequired(object target, RuleArgs e)
        {
            return EmptyValues.IsEmpty(Read(target, e)) ? RuleResult.Failure($"{e.PropertyFriendlyName} is required.") : RuleResult.Success;
        }

        public static RuleResult ValueRequired<T>(object target, RuleArgs e)
        {
            object value = Read(target, e);
            bool empty = EmptyValues.IsEmpty(value) || Equals(value, EmptyValues.Get(typeof(T)));
            return empty ? RuleResult.Failure($"{e.PropertyFriendlyName} is required.") : RuleResult.Success;
        }

        public static RuleResult StringRequired(object target, RuleArgs e)
        {
            return string.IsNullOrWhiteSpace(Read(target, e) as string) ? RuleResult.Failure($"{e.PropertyFriendlyName} is required.") : RuleResult.Success;
        }

        /// <summary>With MaxLengthRuleArgs: fails when the text is longer.</summary>
        public static RuleResult StringMaxLength(object target, RuleArgs e)
        {
            int max = Convert.ToInt32(((DecoratedRuleArgs)e)["MaxLength"], CultureInfo.InvariantCulture);
            string text = Read(target, e) as string;
            return text != null && text.Length > max
                ? RuleResult.Failure($"{e.PropertyFriendlyName} can not exceed {max} characters.")
                : RuleResult.Success;
        }

        /// <summary>With MinLengthRuleArgs: fails when the text (an empty one too) is shorter.</summary>
        public static RuleResult StringMinLength(object target, RuleArgs e)
        {
            int min = Convert.ToInt32(((DecoratedRuleArgs)e)["MinLength"], CultureInfo.InvariantCulture);
            string text = Read(target, e) as string ?? string.Empty;
            return text.Length < min
                ? RuleResult.Failure($"{e.PropertyFriendlyName} must be at least {min} characters long.")
                : RuleResult.Success;
        }

        /// <summary>With RegExRuleArgs: the text must match; a null or empty text as NullResultOptions says.</summary>
        public static RuleResult RegExMatch(object target, RuleArgs e)
        {
            var args = (RegExRuleArgs)e;
            string text = Convert.ToString(Read(target, e), CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text))
            {
                if (args.NullResult == RegExRuleArgs.NullResultOptions.Success) return RuleResult.Success;
                if (args.NullResult == RegExRuleArgs.NullResultOptions.Failed) return RuleResult.Failure($"{e.PropertyFriendlyName} is not in the expected format.");
                text = string.Empty;
            }
            return args.Regex.IsMatch(text) ? RuleResult.Success : RuleResult.Failure($"{e.PropertyFriendlyName} is not in the expected format.");
        }

        /// <summary>With MinValueRuleArgs: fails when the value is below the minimum; an empty value passes.</summary>
        public static RuleResult MinValue(object target, RuleArgs e)
        {
            object min = ((DecoratedRuleArgs)e)["MinValue"];
            int? comparison = CompareValues(Read(target, e), min);
            return comparison < 0 ? RuleResult.Failure($"{e.PropertyFriendlyName} must be at least {min}.") : RuleResult.Success;
        }

        public static RuleResult MinValue<T>(object target, RuleArgs e) => MinValue(target, e);

        /// <summary>With MaxValueRuleArgs: fails when the value is above the maximum; an empty value passes.</summary>
        public static RuleResult MaxValue(object target, RuleArgs e)
        {
            object max = ((DecoratedRuleArgs)e)["MaxValue"];
            int? comparison = CompareValues(Read(target, e), max);
            return comparison > 0 ? RuleResult.Failure($"{e.PropertyFriendlyName} can not exceed {max}.") : RuleResult.Success;
        }

        public static RuleResult MaxValue<T>(object target, RuleArgs e) => MaxValue(target, e);

        /// <summary>With CompareRuleArgs: property Operator other property; passes when either value is empty.</summary>
        public static RuleResult Compare<T>(object target, RuleArgs e)
        {
            var args = (CompareRuleArgs)e;
            object other = ((ManagedObjectCore)target).ReadCore(args.OtherPropertyInfo);
            int? comparison = CompareValues(Read(target, e), other);
            if (comparison == null) return RuleResult.Success;
            bool ok;
            switch (args.Operator)
            {
                case Operator.LT: ok = comparison < 0; break;
                case Operator.GT: ok = comparison > 0; break;
                case Operator.LessThanOrEqual: ok = comparison <= 0; break;
                default: ok = comparison >= 0; break;
            }
            return ok ? RuleResult.Success : RuleResult.Failure($"{e.PropertyFriendlyName} is not valid compared with {args.OtherPropertyInfo.FriendlyName}.");
        }

        /// <summary>
        /// EAN-8, UPC-A, EAN-13 or EAN-14 with a valid check digit. <paramref name="target"/> is the object holding
        /// the property, or the code text itself. An empty code passes.
        /// </summary>
        public static RuleResult EanWellFormed(object target, RuleArgs e)
        {
            string code = target as string ?? Convert.ToString(Read(target, e), CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(code)) return RuleResult.Success;
            bool ok = (code.Length == 8 || code.Length == 12 || code.Length == 13 || code.Length == 14) && code.All(c => c >= '0' && c <= '9');
            if (ok)
            {
                int sum = 0;
                for (int i = code.Length - 2, weight = 3; i >= 0; i--, weight = 4 - weight) sum += (code[i] - '0') * weight;
                ok = (10 - sum % 10) % 10 == code[code.Length - 1] - '0';
            }
            return ok ? RuleResult.Success : RuleResult.Failure($"{e.PropertyFriendlyName} is not a valid EAN code.");
        }

        /// <summary>An absolute, well-formed URI; an empty value passes.</summary>
        public static RuleResult UriWellFormed(object target, RuleArgs e)
        {
            string text = Read(target, e) as string;
            return string.IsNullOrEmpty(text) || Uri.IsWellFormedUriString(text, UriKind.Absolute)
                ? RuleResult.Success
                : RuleResult.Failure($"{e.PropertyFriendlyName} is not a valid address.");
        }

        private static object Read(object target, RuleArgs e)
        {
            return target is ManagedObjectCore managed ? managed.ReadCore(e.PropertyInfo) : target;
        }

        /// <summary>value vs limit (limit converted to the value's type); null when either is empty.</summary>
        private static int? CompareValues(object value, object limit)
        {
            if (EmptyValues.IsEmpty(value) || EmptyValues.IsEmpty(limit) || !(value is IComparable comparable)) return null;
            return comparable.CompareTo(ValueConverter.To(limit, value.GetType()));
        }
    }
}
