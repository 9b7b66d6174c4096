// Stand-in for DevExpress.Persistent.Validation of the application host: validation results and
// the exception that carries them. The rules come from the caller.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.Persistent.Validation {
    public interface IRule {
        string Id { get; }
        IEnumerable Contexts { get; }
        string DetailedDescription { get; }
    }

    public class ValidationContext {
        string id;
        public ValidationContext(string id) {
            this.id = id;
        }
        public string Id { get { return id; } }
    }

    public class RuleMessage {
        string message;
        string information;
        public RuleMessage(string message, string information) {
            this.message = message;
            this.information = information;
        }
        public string Message { get { return message; } }
        public string Information { get { return information; } }
    }

    /// <summary>The rules an object broke, with each rule's message.</summary>
    public class ValidationResult {
        object target;
        List<IRule> brokenRules = new List<IRule>();
        Dictionary<IRule, RuleMessage> messages = new Dictionary<IRule, RuleMessage>();
        public ValidationResult(object target) {
            this.target = target;
        }
        public object Target { get { return target; } }
        public IEnumerable BrokenRules { get { return brokenRules; } }
        public void AddBrokenRule(IRule rule, RuleMessage message) {
            brokenRules.Add(rule);
            messages[rule] = message;
        }
        public RuleMessage GetMessage(IRule rule) {
            return messages[rule];
        }
    }

    public class ValidationException : Exception {
        IList<ValidationResult> results;
        public ValidationException(string message, IList<ValidationResult> results) : base(message) {
            this.results = results;
        }
        public IList<ValidationResult> Results { get { return results; } }
    }
}
