using System;
using System.Configuration;
using DevExpress.ExpressApp.Win;

namespace TorbeTec.Win {
    /// <summary>
    /// Registers the extra skins, loads the modules of the Windows build of TorbeTec.Module, opens
    /// the data file named in App.config and shows the main window.
    /// </summary>
    static class Program {
        [STAThread]
        static void Main() {
            DevExpress.UserSkins.BonusSkins.Register();
            WinApplication application = new WinApplication();
            application.Modules.Add(new DevExpress.ExpressApp.SystemModule.SystemModule());
            application.Modules.Add(new TorbeTec.Module.Module());
            application.Modules.Add(new DevExpress.ExpressApp.FileAttachments.Win.Module());
            application.Modules.Add(new DevExpress.ExpressApp.Objects.Module());
            application.ConnectionString = ConfigurationManager.AppSettings["ConnectionString"];
            try {
                application.Setup();
                application.Start();
            } catch(Exception e) {
                application.HandleException(e);
            }
        }
    }
}
