// Stand-in for the AvalancheX framework (not available): rule arguments, results and broken rules,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.7).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AvalancheX.Business.FieldManager;

namespace AvalancheX.Validation
{
    public enum RuleSeverity
    {
        Error,
        Warning,
        Information
    }

    /// <summary>A rule method: checks <paramref name="target"/> for the property named by <paramref name="e"/>.</summary>
    public delegate RuleResult RuleHandler(object target, RuleArgs e);

    public delegate RuleResult RuleHandler<in T>(T target, RuleArgs e);

    /// <summary>The arguments of a rule: the property it checks and the severity of a failure.</summary>
    public class RuleArgs
    {
        public RuleArgs(IPropertyInfo propertyInfo) : this(propertyInfo, RuleSeverity.Error)
        {
        }

        public RuleArgs(IPropertyInfo propertyInfo, RuleSeverity severity)
        {
            PropertyInfo = propertyInfo ?? throw new ArgumentNullException(nameof(propertyInfo));
            Severity = severity;
        }

        public IPropertyInfo PropertyInfo { get; }
        public string PropertyName => PropertyInfo.Name;
        public string PropertyFriendlyName => PropertyInfo.FriendlyName;
        public RuleSeverity Severity { get; set; }
        /// <summary>The text of a failure that carries no text of its own.</summary>
        public string Description { get; set; }

        /// <summary>The display name of the args' property, for messages.</summary>
        public static string GetPropertyName(RuleArgs e) => e?.PropertyFriendlyName;
    }

    /// <summary>Rule arguments with named values (e.g. "MinValue"); a missing name gives null.</summary>
    public class DecoratedRuleArgs : RuleArgs
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DecoratedRuleArgs(IPropertyInfo propertyInfo) : base(propertyInfo)
        {
        }

        public object this[string key]
        {
            get => _values.TryGetValue(key, out object value) ? value : null;
            set => _values[key] = value;
        }
    }

    /// <summary>The outcome of a rule: success, or a failure with its text.</summary>
    public class RuleResult
    {
        public RuleResult(bool result) : this(result, null)
        {
        }

        public RuleResult(bool result, string description)
        {
            Result = result;
            Description = description;
        }

        public bool Result { get; }
        public string Description { get; }

        public static RuleResult Success => new RuleResult(true);

        public static RuleResult Failure(string description) => new RuleResult(false, description);

        /// <summary>The result with the args' text when it failed without one.</summary>
        public static RuleResult Invoke(RuleResult result, RuleArgs e)
        {
            if (result == null || result.Result || !string.IsNullOrEmpty(result.Description)) return result ?? Success;
            return Failure(e?.Description ?? $"{RuleArgs.GetPropertyName(e)} is not valid.");
        }

        public static implicit operator RuleResult(bool result) => new RuleResult(result);

        /// <summary>A text is a failure with that text.</summary>
        public static implicit operator RuleResult(string description) => Failure(description);
    }

    public class BrokenRule
    {
        internal BrokenRule(string property, string description, RuleSeverity severity)
        {
            Property = property;
            Description = description;
            Severity = severity;
        }

        public string Property { get; }
        public string Description { get; }
        public RuleSeverity Severity { get; }

        public override string ToString() => Description;
    }

    public class BrokenRulesCollection : ReadOnlyCollection<BrokenRule>
    {
        internal BrokenRulesCollection(IList<BrokenRule> list) : base(list)
        {
        }

        public IEnumerable<BrokenRule> GetBrokenRules(string propertyName)
        {
            return this.Where(r => string.Equals(r.Property, propertyName, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
