/*
 * Customizes the nested list view of validation rows. It makes a Show details action the one run
 * for a selected item, and that action opens the single selected row in a modal popup detail view.
 * Once the grid controls exist, it sets up preview lines, error marks and grouping by target. The
 * selected-item action is assigned in OnViewChanging. The ControlsCreated handler is attached in
 * OnActivated and removed in OnDeactivating, so the editor stops calling back once the controller
 * is deactivated.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Validation.Win {
    public class ValidationDisplayableResultsListEditorSettingsController : ViewController {
        private SimpleAction showDetailsAction;
        private void showDetailsAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            ShowViewParameters showViewParameters = new ShowViewParameters();
            // A new in-memory object space hosts the detail view. Reading SelectedObjects[0]
            // relies on RequireSingleObject enabling the action only when exactly one row is
            // selected.
            showViewParameters.CreatedView = Application.CreateDetailView(new ObjectSpaceInMemory(), View.SelectedObjects[0]);
            showViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            showViewParameters.Context = TemplateContext.PopupWindow;
            // DialogController supplies the popup's accept and cancel buttons.
            showViewParameters.Controllers.Add(this.Application.CreateController<DialogController>());
            Application.ShowViewStrategy.ShowView(showViewParameters, new ShowViewSource(Frame, showDetailsAction));
        }
        public ValidationDisplayableResultsListEditorSettingsController() {
            TargetObjectType = typeof(ValidationDisplayableResult);
            TargetViewType = ViewType.ListView;
            TargetViewNesting = Nesting.Nested;
            this.showDetailsAction = new SimpleAction(null, "Show details", "ValidationErrorListView");
            this.showDetailsAction.ContextKind = SelectionDependencyType.RequireSingleObject;
            this.showDetailsAction.Execute += new SimpleActionExecuteEventHandler(showDetailsAction_Execute);
        }
        protected override void OnViewChanging(ViewControllerViewChangingEventArgs args) {
            base.OnViewChanging(args);
            ListView listView = args.View as ListView;
            // IsAssignableFrom also accepts lists whose object type derives from the row type.
            if (listView != null && TargetObjectType.IsAssignableFrom(listView.ObjectType)) {
                listView.Editor.ProcessSelectedItemAction = showDetailsAction;
            }
        }
        protected override void OnActivated() {
            base.OnActivated();
            ((ListView)View).Editor.ControlsCreated += new EventHandler(Editor_ControlsCreated);
        }
        private void Editor_ControlsCreated(object sender, EventArgs e) {
            // The cast expects the WinForms grid list editor; any other editor type throws
            // InvalidCastException here.
            GridListEditor editor = (GridListEditor)sender;
            editor.GridView.OptionsBehavior.AutoExpandAllGroups = true;
            editor.GridView.OptionsView.ShowPreview = true;
            editor.GridView.OptionsView.AutoCalcPreviewLineCount = true;
            // Each row's detailed description is shown as a preview line beneath it, with the line
            // count worked out from the text.
            editor.GridView.PreviewFieldName = "RuleDetailedDescription";
            editor.GridView.OptionsView.ShowIndicator = false;
            editor.GridView.OptionsView.ShowFooter = false;
            ErrorMessages errorMessages = new ErrorMessages();
            List<string> targetsList = new List<string>();
            foreach (ValidationDisplayableResult validationResult in editor.DataSource) {
                // Every row gets an error entry on its RuleMessage column with the text
                // "Validation error".
                errorMessages.AddMessage("RuleMessage", validationResult, "Validation error");
                // Targets are made distinct by display text, so two objects with the same display
                // text count as one target.
                if (!targetsList.Contains(validationResult.Target)) {
                    targetsList.Add(validationResult.Target);
                }
            }
            editor.GridView.ErrorMessages = errorMessages;
            // With one distinct target the Target column is left ungrouped (GroupIndex -1). With
            // two or more, for example two edited objects, rows are grouped by target, and
            // AutoExpandAllGroups keeps every group open.
            if (targetsList.Count == 1) {
                editor.GridView.Columns["Target"].GroupIndex = -1;
            }
            else {
                editor.GridView.Columns["Target"].GroupIndex = 0;
            }
        }
        protected override void OnDeactivating() {
            ((ListView)View).Editor.ControlsCreated -= new EventHandler(Editor_ControlsCreated);
            base.OnDeactivating();
        }
    }
}
