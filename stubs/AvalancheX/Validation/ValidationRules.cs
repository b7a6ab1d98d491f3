// Stand-in for the AvalancheX framework (not available): the per-object rule registry and checker,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.7).
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Business.FieldManager;

namespace AvalancheX.Validation
{
    /// <summary>
    /// The rules of one object. The rules of a property run in priority order (lower first); once a rule of
    /// Error severity fails, the rules with a priority above 0 are skipped. A checked property's broken rules
    /// replace its earlier ones.
    /// </summary>
    public class ValidationRules
    {
        private sealed class Rule
        {
            public Func<object, RuleArgs, RuleResult> Handler;
            public RuleArgs Args;
            public int Priority;
            public RuleSeverity Severity;
            public int Order;
        }

        private readonly object _target;
        private readonly Action<string> _errorsChanged;
        private readonly List<Rule> _rules = new List<Rule>();
        private readonly Dictionary<string, List<string>> _dependencies = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<BrokenRule> _broken = new List<BrokenRule>();

        internal ValidationRules(object target, Action<string> errorsChanged)
        {
            _target = target;
            _errorsChanged = errorsChanged;
        }

        /// <summary>While true, CheckRules (and so SetProperty) runs no rules.</summary>
        public bool SuppressRuleChecking { get; set; }

        public ValidationRules AddRule(RuleHandler handler, RuleArgs args, int priority = 0)
        {
            return Add((t, e) => handler(t, e), args, priority, args.Severity);
        }

        public ValidationRules AddRule(RuleHandler handler, RuleArgs args, RuleSeverity severity)
        {
            args.Severity = severity;
            return Add((t, e) => handler(t, e), args, 0, severity);
        }

        public ValidationRules AddRule(RuleHandler handler, IPropertyInfo propertyInfo, int priority = 0)
        {
            return AddRule(handler, new RuleArgs(propertyInfo), priority);
        }

        public ValidationRules AddRule<T>(RuleHandler handler, IPropertyInfo<T> propertyInfo)
        {
            return AddRule(handler, new RuleArgs(propertyInfo), 0);
        }

        public ValidationRules AddRule<T>(RuleHandler<T> handler, RuleArgs args, int priority = 0)
        {
            // The target is normally a T; a method group taking object may be given with another T (AddRule<RuleArgs>(...)).
            return Add((t, e) => t is T typed ? handler(typed, e) : (RuleResult)handler.Method.Invoke(handler.Target, new[] { t, e }), args, priority, args.Severity);
        }

        public ValidationRules AddRule<T>(RuleHandler<T> handler, IPropertyInfo propertyInfo, int priority = 0)
        {
            return AddRule(handler, new RuleArgs(propertyInfo), priority);
        }

        /// <summary>When <paramref name="propertyInfo"/> is checked, the rules of <paramref name="dependentPropertyInfo"/> run too.</summary>
        public ValidationRules AddDependentProperty(IPropertyInfo propertyInfo, IPropertyInfo dependentPropertyInfo)
        {
            return AddDependentProperty(propertyInfo, dependentPropertyInfo, false);
        }

        public ValidationRules AddDependentProperty(IPropertyInfo propertyInfo, IPropertyInfo dependentPropertyInfo, bool isBidirectional)
        {
            AddDependency(propertyInfo.Name, dependentPropertyInfo.Name);
            if (isBidirectional) AddDependency(dependentPropertyInfo.Name, propertyInfo.Name);
            return this;
        }

        /// <summary>Runs all rules.</summary>
        public void CheckRules()
        {
            if (SuppressRuleChecking) return;
            foreach (string property in _rules.Select(r => r.Args.PropertyName).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
            {
                CheckProperty(property);
            }
        }

        /// <summary>Runs the rules of the property and of the properties depending on it.</summary>
        public void CheckRules(IPropertyInfo propertyInfo)
        {
            CheckRules(propertyInfo.Name);
        }

        public void CheckRules(string propertyName)
        {
            if (SuppressRuleChecking) return;
            var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var pending = new Queue<string>();
            pending.Enqueue(propertyName);
            while (pending.Count > 0)
            {
                string name = pending.Dequeue();
                if (!done.Add(name)) continue;
                CheckProperty(name);
                if (_dependencies.TryGetValue(name, out List<string> dependents))
                {
                    foreach (string dependent in dependents) pending.Enqueue(dependent);
                }
            }
        }

        /// <summary>This object's broken rules (all severities).</summary>
        public BrokenRulesCollection GetBrokenRules()
        {
            lock (_broken)
            {
                return new BrokenRulesCollection(_broken.ToList());
            }
        }

        internal bool HasErrors
        {
            get
            {
                lock (_broken)
                {
                    return _broken.Any(r => r.Severity == RuleSeverity.Error);
                }
            }
        }

        private ValidationRules Add(Func<object, RuleArgs, RuleResult> handler, RuleArgs args, int priority, RuleSeverity severity)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            _rules.Add(new Rule { Handler = handler, Args = args, Priority = priority, Severity = severity, Order = _rules.Count });
            return this;
        }

        private void AddDependency(string property, string dependent)
        {
            if (!_dependencies.TryGetValue(property, out List<string> list)) _dependencies[property] = list = new List<string>();
            if (!list.Contains(dependent, StringComparer.OrdinalIgnoreCase)) list.Add(dependent);
        }

        private void CheckProperty(string propertyName)
        {
            var broken = new List<BrokenRule>();
            bool stopped = false;
            foreach (Rule rule in _rules.Where(r => string.Equals(r.Args.PropertyName, propertyName, StringComparison.OrdinalIgnoreCase))
                .OrderBy(r => r.Priority).ThenBy(r => r.Order).ToList())
            {
                if (stopped && rule.Priority > 0) continue;
                RuleResult result = rule.Handler(_target, rule.Args) ?? RuleResult.Success;
                if (result.Result) continue;
                string description = !string.IsNullOrEmpty(result.Description) ? result.Description
                    : !string.IsNullOrEmpty(rule.Args.Description) ? rule.Args.Description
                    : $"{rule.Args.PropertyFriendlyName} is not valid.";
                broken.Add(new BrokenRule(rule.Args.PropertyName, description, rule.Severity));
                if (rule.Severity == RuleSeverity.Error) stopped = true;
            }
            lock (_broken)
            {
                _broken.RemoveAll(r => string.Equals(r.Property, propertyName, StringComparison.OrdinalIgnoreCase));
                _broken.AddRange(broken);
            }
            _errorsChanged?.Invoke(propertyName);
        }
    }
}
