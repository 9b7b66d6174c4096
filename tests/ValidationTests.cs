/*
 * Tests what happens when a ValidationException reaches the application's exception handling: a
 * window lists the broken rules in a nested grid, while other exceptions end up in the
 * application's messages. A capturing show-view strategy records each shown form and window, so
 * the tests can reach the grid editor through the detail view's first nested frame. Small helper
 * types build rules, targets and validation results. ChangingController exposes the protected
 * view-changing hook. Every test starts its application on a fresh temporary data file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Validation.DiagnosticViews;
using DevExpress.ExpressApp.Validation.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using Xunit;
using ListView = DevExpress.ExpressApp.ListView;

namespace TorbeTec.Tests {
    public class ValidationTests {
        /// <summary>
        /// Records forms and windows in parallel lists, so Forms[i] and Windows[i] come from the
        /// same ShowForm call.
        /// </summary>
        class CapturingStrategy : ShowViewStrategy {
            public List<Form> Forms = new List<Form>();
            public List<Window> Windows = new List<Window>();
            public CapturingStrategy(XafApplication application) : base(application) { }
            /// <summary>
            /// Show is non-modal and returns at once, so the test keeps running while the form
            /// stays open.
            /// </summary>
            protected override void ShowForm(Form form, Window window) {
                form.Show();
                Forms.Add(form);
                Windows.Add(window);
            }
        }
        /// <summary>
        /// Has a single "Save" context, which the first test expects as the RuleContexts cell text.
        /// </summary>
        class Rule : IRule {
            string id;
            public Rule(string id) { this.id = id; }
            public string Id { get { return id; } }
            public IEnumerable Contexts { get { return new ValidationContext[] { new ValidationContext("Save") }; } }
            public string DetailedDescription { get { return "Description of " + id; } }
        }
        /// <summary>
        /// ToString returns the given name, which is what the test's expected row texts such as
        /// "Amy:RuleC" show for the target.
        /// </summary>
        class Target {
            string name;
            public Target(string name) { this.name = name; }
            public override string ToString() { return name; }
        }
        /// <summary>
        /// Results is marked for ListPropertyEditor, so the holder's detail view gets the nested
        /// list frame that NestedGrid reads.
        /// </summary>
        public class ContextResults {
            List<ContextValidationResult> results = new List<ContextValidationResult>();
            [Custom("PropertyEditorType", "DevExpress.ExpressApp.Editors.ListPropertyEditor")]
            public IList<ContextValidationResult> Results { get { return results; } }
        }

        /// <summary>
        /// Lets a test call the protected OnViewChanging with any view, including null.
        /// </summary>
        class ChangingController : ValidationDisplayableResultsListEditorSettingsController {
            public void Change(DevExpress.ExpressApp.View view) { OnViewChanging(new ViewControllerViewChangingEventArgs(view)); }
        }

        /// <summary>
        /// Adds one broken rule per name. For example, Broken("Zed", "RuleA", "RuleB") gives two
        /// entries, with messages "RuleA is broken" and "error of RuleA" for the first.
        /// </summary>
        static ValidationResult Broken(string target, params string[] rules) {
            ValidationResult result = new ValidationResult(new Target(target));
            foreach(string rule in rules) result.AddBrokenRule(new Rule(rule), new RuleMessage(rule + " is broken", "error of " + rule));
            return result;
        }
        /// <summary>
        /// Assumes the window shows a DetailView whose first nested frame holds a ListView with a
        /// GridListEditor; any other shape throws InvalidCastException.
        /// </summary>
        static GridListEditor NestedGrid(Window window) {
            return (GridListEditor)((ListView)((DetailView)window.View).NestedFrames[0].View).Editor;
        }

        [Fact]
        public void BrokenRulesOfTwoTargetsAreListedGroupedByTarget() {
            TestApplication application = new TestApplication(TestData.NewFile());
            CapturingStrategy strategy = new CapturingStrategy(application);
            application.ShowViewStrategy = strategy;
            // Zed is passed before Amy, yet the expected rows are ordered by target and then by
            // rule: Amy:RuleC, Zed:RuleA, Zed:RuleB.
            application.HandleException(new ValidationException("invalid", new ValidationResult[] { Broken("Zed", "RuleA", "RuleB"), Broken("Amy", "RuleC") }));
            Assert.Empty(application.Messages);
            Assert.Single(strategy.Forms);
            GridListEditor editor = NestedGrid(strategy.Windows[0]);
            List<string> targets = new List<string>();
            foreach(ValidationDisplayableResult row in editor.GridView.Rows) targets.Add(row.Target + ":" + row.RuleId);
            Assert.Equal(new string[] { "Amy:RuleC", "Zed:RuleA", "Zed:RuleB" }, targets.ToArray());
            // With two targets, the Target column is the first grouping level.
            Assert.Equal(0, editor.GridView.Columns["Target"].GroupIndex);
            Assert.False(editor.GridView.Grid.RowHeadersVisible);
            // Row 0 is Amy/RuleC, so its cells hold that rule's message, its "Save" context and
            // its error text.
            DataGridViewRow first = editor.GridView.Grid.Rows[0];
            Assert.Equal("Validation error", first.Cells["RuleMessage"].ErrorText);
            Assert.Equal("RuleC is broken", first.Cells["RuleMessage"].Value);
            Assert.Equal("Save", first.Cells["RuleContexts"].Value);
            Assert.Equal("error of RuleC", first.Cells["RuleError"].Value);
            List<string> buttons = new List<string>();
            // Looks for buttons only one level below the form's top controls. Close must be the
            // only one found.
            foreach(Control control in strategy.Forms[0].Controls) foreach(Control button in control.Controls) if(button is Button) buttons.Add(button.Text);
            Assert.Equal(new string[] { "Close" }, buttons.ToArray());

            // Row 1 is Zed:RuleA; processing it must open a second window whose detail view shows
            // that result.
            editor.GridView.Grid.Rows[1].Selected = true;
            editor.ProcessSelectedItem();
            Assert.Equal(2, strategy.Windows.Count);
            Assert.Equal("RuleA", ((ValidationDisplayableResult)((DetailView)strategy.Windows[1].View).CurrentObject).RuleId);
        }

        [Fact]
        public void OneTargetIsNotGroupedAndOtherExceptionsGoOn() {
            TestApplication application = new TestApplication(TestData.NewFile());
            CapturingStrategy strategy = new CapturingStrategy(application);
            application.ShowViewStrategy = strategy;
            application.HandleException(new ValidationException("invalid", new ValidationResult[] { Broken("Amy", "RuleA", "RuleB") }));
            // With a single target, GroupIndex -1 means the rows are not grouped.
            Assert.Equal(-1, NestedGrid(strategy.Windows[0]).GridView.Columns["Target"].GroupIndex);
            // A non-validation exception opens no window and only adds its message text.
            application.HandleException(new InvalidOperationException("other"));
            Assert.Single(strategy.Windows);
            Assert.Equal(new string[] { "other" }, application.Messages.ToArray());
        }

        [Fact]
        public void ViewChangingToADetailViewNoViewOrAnotherClassListLeavesThemAlone() {
            TestApplication application = new TestApplication(TestData.NewFile());
            ChangingController controller = new ChangingController();
            ListView clients = application.CreateListView(application.CreateObjectSpace(), typeof(TorbeTec.Module.Individual), true);
            // Feeds the controller a detail view, then null, then a list of another class; the
            // Individual list's ProcessSelectedItemAction must end up null.
            controller.Change(application.CreateDetailView(new ObjectSpaceInMemory(), new Target("Amy")));
            controller.Change(null);
            controller.Change(clients);
            Assert.Null(clients.Editor.ProcessSelectedItemAction);
        }

        [Fact]
        public void NestedContextResultListHidesIndicatorAndFooter() {
            TestApplication application = new TestApplication(TestData.NewFile());
            CapturingStrategy strategy = new CapturingStrategy(application);
            application.ShowViewStrategy = strategy;
            ContextResults holder = new ContextResults();
            holder.Results.Add(new ContextValidationResult());
            // Shows the holder's detail view straight through the strategy, with a source that has
            // no frame and no action.
            application.ShowViewStrategy.ShowView(new ShowViewParameters(application.CreateDetailView(new ObjectSpaceInMemory(), holder)), new ShowViewSource(null, null));
            GridListEditor editor = NestedGrid(strategy.Windows[0]);
            Assert.False(editor.GridView.OptionsView.ShowIndicator);
            Assert.False(editor.GridView.OptionsView.ShowFooter);
        }
    }
}
