/*
 * Flattens one broken rule of one validation result into read-only strings for display. These are
 * the target's display text, the rule id, its context ids, the message text, the message
 * information and the rule's detailed description. Everything is computed once in the constructor,
 * and the properties just return the stored values.
 */
using System;
using System.Collections.Generic;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Validation.DiagnosticViews;

namespace DevExpress.ExpressApp.Validation.Win {
    [SuppressActions]
    [NonPersistent]
    public class ValidationDisplayableResult {
        private Dictionary model;
        private string target;
        private string ruleMessage;
        private string ruleDetailedDescription;
        private string ruleError;
        private string ruleContexts;
        private string ruleId;
        public ValidationDisplayableResult(ValidationResult result, IRule rule, Dictionary model) {
            this.model = model;
            target = ReflectionHelper.GetObjectDisplayText(result.Target);
            this.ruleId = rule.Id;
            List<string> ctxList = new List<string>();
            foreach (ValidationContext item in rule.Contexts) {
                ctxList.Add(item.Id);
            }
            // Context ids are joined with semicolons in the order the rule lists them, so contexts
            // Save and Delete give "Save;Delete".
            ruleContexts = String.Join(";", ctxList.ToArray());
            // GetMessage is called twice for the same rule, once for the message text and once for
            // its Information part.
            ruleMessage = result.GetMessage(rule).Message;
            ruleError = result.GetMessage(rule).Information;
            ruleDetailedDescription = rule.DetailedDescription;
        }
        public string Target {
            get {
                return target;
            }
        }
        public string RuleId {
            get {
                return ruleId;
            }
        }
        public string RuleContexts {
            get {
                return ruleContexts;
            }
        }
        /// <summary>
        /// The three long texts are marked with unlimited size, unlike the short id, context and
        /// target strings.
        /// </summary>
        [Size(-1)]
        public string RuleMessage {
            get {
                return ruleMessage;
            }
        }
        [Size(-1)]
        public string RuleDetailedDescription {
            get {
                return ruleDetailedDescription;
            }
        }
        [Size(-1)]
        public string RuleError {
            get {
                return ruleError;
            }
        }
    }
}
