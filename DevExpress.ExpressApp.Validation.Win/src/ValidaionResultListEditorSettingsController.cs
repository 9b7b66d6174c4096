/*
 * Hides the row indicator and footer of the grid that shows context validation results inside
 * nested list views. The change is applied when the list editor creates its controls, through a
 * handler attached on activation and removed on deactivation.
 */
using System;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.ExpressApp.Validation.DiagnosticViews;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Validation.Win {
    /// <summary>
    /// Active only for nested ListViews of ContextValidationResult, which makes the ListView casts
    /// in OnActivated and OnDeactivating hold.
    /// </summary>
    public class ValidaionResultListEditorSettingsController : ViewController {
        public ValidaionResultListEditorSettingsController() {
            TargetObjectType = typeof(ContextValidationResult);
            TargetViewType = ViewType.ListView;
            TargetViewNesting = Nesting.Nested;
        }
        protected override void OnActivated() {
            base.OnActivated();
            ((ListView)View).Editor.ControlsCreated += new EventHandler(Editor_ControlsCreated);
        }
        /// <summary>
        /// The sender is cast to GridListEditor, so this assumes the nested list view uses the grid
        /// editor.
        /// </summary>
        private void Editor_ControlsCreated(object sender, EventArgs e) {
            GridListEditor editor = (GridListEditor)sender;
            editor.GridView.OptionsView.ShowIndicator = false;
            editor.GridView.OptionsView.ShowFooter = false;
        }
        /// <summary>
        /// A new delegate for the same instance method compares equal to the one added, so this
        /// removes the earlier subscription.
        /// </summary>
        protected override void OnDeactivating() {
            ((ListView)View).Editor.ControlsCreated -= new EventHandler(Editor_ControlsCreated);
            base.OnDeactivating();
        }
    }
}
