/*
 * Checks module-level behaviour of the application: storing and restoring a document's file
 * through FileAttachmentController, the attachments-folder setting, whether the objects module
 * registers the base persistent classes, and registration of the bonus skins. Settings reaches a
 * settings singleton by reflection, and SetUp builds a bare XafApplication around a single module.
 */
using System;
using System.IO;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.FileAttachments.Win;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Skins;
using TorbeTec.Module;
using Xunit;

namespace TorbeTec.Tests {
    public class ModulesTests {
        /// <summary>
        /// Finds FileAttachmentPathSettings by name in the controller's assembly, reads its static
        /// Instance and invokes the named public method on it. Reflection wraps anything the method
        /// throws in TargetInvocationException, so the inner exception is rethrown for
        /// Assert.Throws to see its real type; rethrowing this way starts a new stack trace.
        /// </summary>
        static object Settings(string method, params object[] args) {
            Type type = typeof(FileAttachmentController).Assembly.GetType("DevExpress.ExpressApp.FileAttachments.Win.FileAttachmentPathSettings");
            object instance = type.GetProperty("Instance").GetValue(null, null);
            try {
                return type.GetMethod(method).Invoke(instance, args);
            } catch(TargetInvocationException e) {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Bytes including 0, 255 and a CR LF pair are loaded into a document and committed. They
        /// are read back through a second TestApplication on the same file and saved out again, and
        /// both the bytes and the original file name must survive.
        /// </summary>
        [Fact]
        public void DocumentFileGoesIntoTheDataFileAndComesBackOut() {
            string file = TestData.NewFile();
            TestApplication application = new TestApplication(file);
            ObjectSpace space = application.CreateObjectSpace();
            Documents document = new Documents(space.Session);
            document.Notes = "letter";
            string source = Path.GetTempFileName();
            byte[] content = new byte[] { 0, 7, 255, 13, 10, 42 };
            File.WriteAllBytes(source, content);
            FileAttachmentController controller = application.CreateController<FileAttachmentController>();
            controller.LoadFile(document, source);
            space.CommitChanges();

            // A new application and object space on the same file make the document come back from
            // stored data, not from the first session's objects.
            ObjectSpace reopened = new TestApplication(file).CreateObjectSpace();
            Documents loaded = reopened.Session.FindObject<Documents>(new BinaryOperator("Notes", "letter"));
            string target = Path.GetTempFileName();
            // The controller created by the first application saves the document that the second
            // one loaded.
            controller.SaveFile(loaded, target);
            Assert.Equal(content, File.ReadAllBytes(target));
            Assert.Equal(Path.GetFileName(source), loaded.File.FileName);
        }

        /// <summary>
        /// The default folder is the Personal special folder, and a folder set through
        /// SetAttachmentsFolderName comes back unchanged. After UpdateModel with an empty
        /// Dictionary, the getter throws ArgumentException naming Options\Attachments.
        /// </summary>
        [Fact]
        public void AttachmentsFolderDefaultsToMyDocumentsKeepsTheChosenOneAndNeedsTheNode() {
            // The application is only constructed; nothing else in this test refers to it.
            new TestApplication(TestData.NewFile());
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Settings("GetAttachmentsFolderName"));
            Settings("SetAttachmentsFolderName", "/tmp/letters");
            Assert.Equal("/tmp/letters", Settings("GetAttachmentsFolderName"));
            Settings("UpdateModel", new Dictionary());
            ArgumentException error = Assert.Throws<ArgumentException>(delegate { Settings("GetAttachmentsFolderName"); });
            Assert.Contains("Options\\Attachments", error.Message);
        }

        /// <summary>
        /// Adds the single module to a fresh XafApplication and runs Setup, so PersistentTypes then
        /// shows what that module contributed.
        /// </summary>
        static XafApplication SetUp(ModuleBase module) {
            XafApplication application = new XafApplication();
            application.Modules.Add(module);
            application.Setup();
            return application;
        }

        /// <summary>
        /// The constructor argument decides the outcome: Module(true) adds Person to the persistent
        /// types and the parameterless constructor does not.
        /// </summary>
        [Fact]
        public void BaseObjectsModuleAddsTheBaseClassesOnlyWhenAsked() {
            Assert.Contains(typeof(Person), SetUp(new DevExpress.ExpressApp.Objects.Module(true)).PersistentTypes);
            Assert.DoesNotContain(typeof(Person), SetUp(new DevExpress.ExpressApp.Objects.Module()).PersistentTypes);
        }

        /// <summary>
        /// Register runs before the names are checked, and each of the five names must then appear
        /// in SkinManager.Default.
        /// </summary>
        [Fact]
        public void BonusSkinsAreRegisteredByName() {
            DevExpress.UserSkins.BonusSkins.Register();
            foreach(string name in new string[] { "Coffee", "Liquid Sky", "London Liquid Sky", "Glass Oceans", "Stardust" }) {
                Assert.Contains(name, SkinManager.Default.SkinNames);
            }
        }
    }
}
