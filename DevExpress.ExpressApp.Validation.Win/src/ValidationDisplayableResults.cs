/*
 * Wraps a list of validation results as one non-persistent object whose Results list holds one
 * display row per broken rule. A result breaking three rules yields three rows, and a result with
 * no broken rules adds none.
 */
using System.Collections.Generic;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Validation.Win {
    [NonPersistent]
    public class ValidationDisplayableResults {
        private IList<ValidationDisplayableResult> displayableResults;
        public ValidationDisplayableResults(IList<ValidationResult> results, Dictionary model) {
            displayableResults = new List<ValidationDisplayableResult>();
            foreach (ValidationResult result in results) {
                foreach (IRule rule in result.BrokenRules) {
                    displayableResults.Add(new ValidationDisplayableResult(result, rule, model));
                }
            }
        }
        /// <summary>
        /// The custom attribute asks for a list property editor, so the rows are shown as a nested
        /// list view.
        /// </summary>
        [CustomAttribute("PropertyEditorType", "DevExpress.ExpressApp.Editors.ListPropertyEditor")]
        public IList<ValidationDisplayableResult> Results {
            get { return displayableResults; }
        }
    }
}
