/*
 * Intercepts exceptions in the Windows application's main window. When one is a
 * ValidationException, it shows the exception's results in a modal popup instead. The handler is
 * attached in OnActivated and detached in OnDeactivating, and both cast Application to
 * WinApplication.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Validation.Win {
    public class ValidationResultsShowingController : WindowController {
        public ValidationResultsShowingController() {
            TargetWindowType = WindowType.Main;
        }
        protected override void OnActivated() {
            base.OnActivated();
            ((WinApplication)Application).CustomHandleException += new EventHandler<CustomHandleExceptionEventArgs>(ValidationResultsShowingController_CustomHandleException);
        }
        protected override void OnDeactivating() {
            ((WinApplication)Application).CustomHandleException -= new EventHandler<CustomHandleExceptionEventArgs>(ValidationResultsShowingController_CustomHandleException);
            base.OnDeactivating();
        }
        private void ValidationResultsShowingController_CustomHandleException(object sender, CustomHandleExceptionEventArgs e) {
            ValidationException exception = e.Exception as ValidationException;
            if (exception != null) {
                // Setting Handled keeps the application's default exception handling from running
                // for validation failures; any other exception is left to it.
                e.Handled = true;
                // The results wrapper turns each broken rule into one row of its nested list,
                // using a fresh object space.
                View validationDetailView = Application.CreateDetailView(Application.CreateObjectSpace(), new ValidationDisplayableResults(exception.Results, Application.Model));
                ShowViewParameters svp = new ShowViewParameters(validationDetailView);
                svp.TargetWindow = TargetWindow.NewModalWindow;
                svp.Context = TemplateContext.PopupWindow;
                DialogController dc = new DialogController();
                // Accept is relabelled with the localized Close text and cancel gets an empty
                // caption. Because SaveOnAccept is false, closing the popup saves nothing.
                dc.AcceptAction.Caption = DevExpress.ExpressApp.Utils.CaptionHelper.GetLocalizedText("DialogButtons", "Close", "Close");
                dc.CancelAction.Caption = "";
                dc.SaveOnAccept = false;
                svp.Controllers.Add(dc);
                // No action triggered this view, so the source action is null.
                Application.ShowViewStrategy.ShowView(svp, new ShowViewSource(Frame, null));
            }
        }
    }
}
