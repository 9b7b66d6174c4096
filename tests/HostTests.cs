/*
 * Drives the whole desktop application through TestApplication, a WinApplication over a given data
 * file that records error messages instead of showing them. The tests check several things.
 * Seeding must happen once across repeated starts. New must stop at the client limit. A client
 * must be editable through property descriptors and found again after a restart, with its name and
 * address fields rebuilt and its seeded tasks present. MainForm is checked for its grid, property
 * pane, reference drop-downs, collection tabs and class switching, and the Web Help browser window
 * is opened and inspected. The static helpers reach controls the way a user would, and Picker
 * stands in for the Windows Forms drop-down service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.FileAttachments.Win;
using DevExpress.ExpressApp.Reports;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Xpo;
using TorbeTec.Module;
using Xunit;
using ListView = DevExpress.ExpressApp.ListView;

namespace TorbeTec.Tests {
    /// <summary>The start's application, with error messages recorded instead of shown.</summary>
    public class TestApplication : WinApplication {
        /// <summary>
        /// ShowErrorMessage adds to this list, so a test can assert that no error came up or read
        /// the exact text.
        /// </summary>
        public List<string> Messages = new List<string>();
        public TestApplication(string file) {
            Modules.Add(new DevExpress.ExpressApp.SystemModule.SystemModule());
            Modules.Add(new TorbeTec.Module.Module());
            Modules.Add(new DevExpress.ExpressApp.FileAttachments.Win.Module());
            Modules.Add(new DevExpress.ExpressApp.Objects.Module());
            // The data file is passed in, so a second instance on the same file sees what the
            // first one stored. The restart checks depend on this.
            ConnectionString = "Data Source=" + file;
            Setup();
            CreateMainWindow();
        }
        protected override void ShowErrorMessage(string message) {
            Messages.Add(message);
        }
        /// <summary>
        /// Only the main window's active actions are searched, and the first one with an exactly
        /// equal caption wins. With no match the result is null, so Run fails on a caption that is
        /// not present.
        /// </summary>
        public SimpleAction FindAction(string caption) {
            foreach(SimpleAction action in MainWindow.GetActiveActions()) {
                if(action.Caption == caption) return action;
            }
            return null;
        }
        public void Run(string caption, ListView view) {
            // The action runs on whatever the view currently selects. After a New, that is the
            // object just created.
            FindAction(caption).DoExecute(view.SelectedObjects);
        }
    }

    public class HostTests {
        /// <summary>
        /// Counts through a fresh object space on every call, instead of through a view that a test
        /// may still be editing.
        /// </summary>
        static int Count(TestApplication application, Type type) {
            return application.CreateObjectSpace().CreateCollection(type).Count;
        }

        [Fact]
        public void SetupSeedsOnceAndStartShowsTheAgencies() {
            string file = TestData.NewFile();
            // The same file is opened twice. Equal counts on both starts show the seed data is
            // added once, not once per start.
            for(int start = 0; start < 2; start++) {
                TestApplication application = new TestApplication(file);
                Assert.Equal(3, Count(application, typeof(Agency)));
                Assert.Equal(1, Count(application, typeof(Contacts)));
                Assert.Equal(9, Count(application, typeof(CreditDisputeType)));
                Assert.Equal(3, Count(application, typeof(TaskType)));
                Assert.Equal(19, Count(application, typeof(ReportData)));
            }
            TestApplication started = new TestApplication(file);
            ReportData report = started.CreateObjectSpace().Session.FindObject<ReportData>(new BinaryOperator("Name", "Consumer FICO Information"));
            Assert.Contains("FicoInfo", report.Content);
            Agency equifax = started.CreateObjectSpace().Session.FindObject<Agency>(new BinaryOperator("Name", "Equifax Information Services LLC"));
            Assert.Equal("Atlanta", equifax.City);
            // DisplayAddress is rebuilt from the new City value on read, giving "Decatur, GA
            // 30374".
            equifax.City = "Decatur";
            Assert.Equal("Decatur, GA 30374", equifax.DisplayAddress);
            MainForm form = new MainForm(started);
            form.Classes.SelectedItem = typeof(Agency);
            // Selecting Agency in the class list must fill the grid with the three seeded
            // agencies.
            Assert.Equal(3, ((DevExpress.ExpressApp.Win.Editors.GridListEditor)form.View.Editor).GridView.Grid.Rows.Count);
            form.Dispose();
        }

        [Fact]
        public void NewIsRefusedAtTheFifthClient() {
            TestApplication application = new TestApplication(TestData.NewFile());
            ListView view = application.ShowListView(typeof(Individual));
            Control control = view.Control;
            // Four News pass without a message. The fifth is refused with this exact text, spaces
            // included, and the store still holds only four clients.
            for(int i = 0; i < 4; i++) application.Run("New", view);
            Assert.Empty(application.Messages);
            application.Run("New", view);
            Assert.Equal(new string[] { " The TorbeTec Version Only Allows for up to 4 Users " }, application.Messages.ToArray());
            Assert.Equal(4, view.ObjectSpace.CreateCollection(typeof(Individual)).Count);
        }

        [Fact]
        public void ClientMadeWithNewIsEditedSavedAndFoundAfterRestart() {
            string file = TestData.NewFile();
            TestApplication application = new TestApplication(file);
            ListView view = application.ShowListView(typeof(Individual));
            Control control = view.Control;
            application.Run("New", view);
            Individual client = (Individual)view.CurrentObject;
            // The wrapper's property descriptors are used, so each write goes through the same
            // path as the property pane.
            ObjectEditWrapper wrapper = new ObjectEditWrapper(view.ObjectSpace, client);
            PropertyDescriptorCollection properties = wrapper.GetProperties();
            properties["LastName"].SetValue(wrapper, "Doe");
            properties["FirstName"].SetValue(wrapper, "Jane");
            properties["MiddleName"].SetValue(wrapper, "Q");
            properties["City"].SetValue(wrapper, "Austin");
            properties["State"].SetValue(wrapper, "TX");
            properties["Zip"].SetValue(wrapper, "78701");
            // The derived fields are written as empty strings. After the restart they still read
            // the values built from the name and address parts, so these writes do not stick.
            properties["FullName"].SetValue(wrapper, "");
            properties["DisplayName"].SetValue(wrapper, "");
            properties["DisplayAddress"].SetValue(wrapper, "");
            properties["SSN"].SetValue(wrapper, "123-45-6789");
            // New alone gives the client two tasks before anything is saved.
            Assert.Equal(2, client.Tasks.Count);
            application.Run("Save", view);
            Assert.Empty(application.Messages);

            ListView events = application.ShowListView(typeof(Events));
            control = events.Control;
            application.Run("New", events);
            // An Events object made with New must save without an error, leaving exactly one in
            // the store.
            application.Run("Save", events);
            Assert.Empty(application.Messages);
            Assert.Equal(1, Count(application, typeof(Events)));

            TestApplication restarted = new TestApplication(file);
            Individual loaded = restarted.CreateObjectSpace().Session.FindObject<Individual>(new BinaryOperator("SSN", "123-45-6789"));
            // The formats are "Last , First,Middle" for FullName, "First Middle Last" for
            // DisplayName, and "City,State Zip" for DisplayAddress.
            Assert.Equal("Doe , Jane,Q", loaded.FullName);
            Assert.Equal("Jane Q Doe", loaded.DisplayName);
            Assert.Equal("Austin,TX 78701", loaded.DisplayAddress);
            loaded.LastName = "Roe";
            loaded.City = "Dallas";
            loaded.PreviousCity = "Waco";
            Assert.Equal("Roe , Jane,Q", loaded.FullName);
            Assert.Equal("Jane Q Roe", loaded.DisplayName);
            Assert.Equal("Dallas,TX 78701", loaded.DisplayAddress);
            // Only PreviousCity is set, so PreAddress comes out as "Waco, " with nothing after the
            // comma.
            Assert.Equal("Waco, ", loaded.PreAddress);
            List<int> due = new List<int>();
            // Each task's span from start to due date is rounded to whole days. The spans are
            // sorted because the order of the collection is not relied on, and the seeded tasks
            // span 5 and 35 days.
            foreach(Tasks task in loaded.Tasks) due.Add((int)Math.Round((task.DueDate - task.StartDate).TotalDays));
            due.Sort();
            Assert.Equal(new int[] { 5, 35 }, due.ToArray());
        }

        /// <summary>Picks the last item of the drop-down list that shows the text, as a click would.</summary>
        class Picker : IServiceProvider, IWindowsFormsEditorService {
            string text;
            public List<string> Shown = new List<string>();
            public Picker(string text) { this.text = text; }
            /// <summary>
            /// Returns itself for any service type, so the editor gets this object as its
            /// IWindowsFormsEditorService.
            /// </summary>
            public object GetService(Type serviceType) { return this; }
            public void DropDownControl(Control control) {
                ListBox list = (ListBox)control;
                foreach(object item in list.Items) Shown.Add(item.ToString());
                // For duplicate texts the last match is taken. If the text is not shown,
                // LastIndexOf gives -1, which leaves nothing selected.
                list.SelectedIndex = Shown.LastIndexOf(text);
            }
            public void CloseDropDown() { }
            /// <summary>
            /// No dialog is ever shown, and the result is always None.
            /// </summary>
            public DialogResult ShowDialog(Form dialog) { return DialogResult.None; }
        }
        static MainForm Show(TestApplication application, Type type) {
            MainForm form = new MainForm(application);
            form.Show();
            form.Classes.SelectedItem = type;
            return form;
        }
        /// <summary>Reads or writes a member of the pane's object as the PropertyGrid does, through its owner.</summary>
        static object Edit(PropertyGrid pane, string name, object value, bool write) {
            ICustomTypeDescriptor wrapper = (ICustomTypeDescriptor)pane.SelectedObject;
            PropertyDescriptor property = wrapper.GetProperties()[name];
            object owner = wrapper.GetPropertyOwner(property);
            if(write) property.SetValue(owner, value);
            return property.GetValue(owner);
        }
        static object Pick(PropertyGrid pane, string name, Picker picker) {
            ICustomTypeDescriptor wrapper = (ICustomTypeDescriptor)pane.SelectedObject;
            UITypeEditor editor = (UITypeEditor)wrapper.GetProperties()[name].GetEditor(typeof(UITypeEditor));
            // EditValue gets no context and no current value, only the picker as the provider, and
            // whatever it returns is written to the member.
            return Edit(pane, name, editor.EditValue(null, picker, null), true);
        }
        static SimpleAction PageAction(TabPage page, string caption) {
            foreach(Control control in page.Controls) {
                // Buttons are looked for one level inside each child of the page, and each
                // button's Tag holds the SimpleAction it runs.
                foreach(Control button in control.Controls) if(button.Text == caption) return (SimpleAction)button.Tag;
            }
            return null;
        }
        static void Run(SimpleAction action) {
            // Runs on the selection of the view in the action's own frame, such as a nested list
            // on a tab, not the main view.
            action.DoExecute(action.Controller.Frame.View.SelectedObjects);
        }
        static TabPage Open(MainForm form, string collection) {
            // The last page whose text matches is selected. If none matches, the tab that was
            // already selected is returned.
            foreach(TabPage page in form.Collections.TabPages) if(page.Text == collection) form.Collections.SelectedTab = page;
            return form.Collections.SelectedTab;
        }

        [Fact]
        public void PaneReadsAndWritesTheCurrentObjectAndSaveShowsItInTheList() {
            TestApplication application = new TestApplication(TestData.NewFile());
            MainForm form = Show(application, typeof(Agency));
            DataGridView grid = ((GridListEditor)form.View.Editor).GridView.Grid;
            // The seeded agencies list Experian in the second row, which is the row the pane must
            // then show.
            grid.CurrentCell = grid.Rows[1].Cells[0];
            Assert.Equal("Experian", Edit(form.Pane, "Name", null, false));
            Edit(form.Pane, "Name", "Experian Inc", true);
            Assert.Equal("Experian Inc", ((Agency)form.View.CurrentObject).Name);
            bool redrawn = false;
            // The flag proves that Save makes the grid redraw, and the cell check shows it now
            // holds the new name.
            grid.Invalidated += delegate { redrawn = true; };
            application.Run("Save", form.View);
            Assert.True(redrawn);
            Assert.Equal("Experian Inc", grid.Rows[1].Cells["Name"].Value);
            form.Dispose();
        }

        [Fact]
        public void ReferencesArePickedByNameAndTheItemPickedIsSet() {
            TestApplication application = new TestApplication(TestData.NewFile());
            MainForm form = Show(application, typeof(CreditScores));
            application.Run("New", form.View);
            Picker picker = new Picker("TransUnion Consumer Solutions");
            Assert.Equal("TransUnion Consumer Solutions", ((Agency)Pick(form.Pane, "Agency", picker)).Name);
            // The drop-down lists an empty entry first, then the agency names.
            Assert.Equal(new string[] { "", "Equifax Information Services LLC", "Experian", "TransUnion Consumer Solutions" }, picker.Shown.ToArray());
            Assert.Equal("Experian", ((Agency)Pick(form.Pane, "Agency", new Picker("Experian"))).Name);
            Individual first = new Individual(form.View.ObjectSpace.Session);
            Individual second = new Individual(form.View.ObjectSpace.Session);
            first.LastName = second.LastName = "Doe";
            // Two unsaved clients share the name "Doe", and the picker takes the last one shown.
            // Getting the second one back shows that new objects appear in the list in the order
            // they were made.
            Assert.Same(second, Pick(form.Pane, "Individual", new Picker("Doe")));
            form.Dispose();
        }

        [Fact]
        public void ClientCollectionsOpenAsNestedListsWithTheirItemsActions() {
            string file = TestData.NewFile();
            TestApplication application = new TestApplication(file);
            MainForm form = Show(application, typeof(Individual));
            application.Run("New", form.View);
            Individual client = (Individual)form.View.CurrentObject;
            // An Individual shows eight collection tabs. Its Tasks list already holds the two
            // tasks that New made.
            Assert.Equal(8, form.Collections.TabPages.Count);
            Assert.Equal(2, ((ListView)PageAction(Open(form, "Tasks"), "New").Controller.Frame.View).CollectionSource.Count);
            TabPage docs = Open(form, "Docs");
            Run(PageAction(docs, "New"));
            Documents document = client.Docs[0];
            Assert.NotNull(PageAction(docs, "Save File"));
            string source = Path.GetTempFileName();
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
            ((FileAttachmentController)PageAction(docs, "Attach File").Controller).LoadFile(document, source);
            Run(PageAction(docs, "Save"));
            form.Dispose();
            // A null criterion returns the first Individual. The new file holds only the one
            // client made here.
            Individual loaded = new TestApplication(file).CreateObjectSpace().Session.FindObject<Individual>(null);
            Assert.Equal(new byte[] { 1, 2, 3 }, loaded.Docs[0].File.Content);
            Assert.Equal(2, loaded.Tasks.Count);
        }

        [Fact]
        public void ChangingTheClassWithALaterTabOpenShowsTheNewClassAndItsTabs() {
            TestApplication application = new TestApplication(TestData.NewFile());
            MainForm form = Show(application, typeof(Individual));
            application.Run("New", form.View);
            Open(form, "CreditDispute");
            form.Classes.SelectedItem = typeof(Agency);
            Assert.Equal(typeof(Agency), form.View.ObjectType);
            // Switching to Agency while a later tab of Individual is open must rebuild the tabs
            // for Agency and keep the form alive.
            Assert.Equal("CreditScores CreditDispute", form.Collections.TabPages[0].Text + " " + form.Collections.TabPages[1].Text);
            Assert.False(form.IsDisposed);
            form.Dispose();
        }

        [Fact]
        public void WebHelpOpensTheBrowserWindowWithItsToolbar() {
            TestApplication application = new TestApplication(TestData.NewFile());
            ListView view = application.ShowListView(typeof(Agency));
            List<string> items = new List<string>();
            // The assertions after Run expect the items to be gathered already, so this timer has
            // to find the browser window and close it before Run returns.
            Timer timer = new Timer();
            timer.Interval = 300;
            timer.Tick += delegate {
                foreach(Form form in System.Windows.Forms.Application.OpenForms) {
                    if(form is WebForm) {
                        // The timer is stopped before anything else, so the window is recorded and
                        // closed only once.
                        timer.Stop();
                        items.Add(form.Text);
                        foreach(Control control in form.Controls) {
                            ToolStrip strip = control as ToolStrip;
                            if(strip != null) foreach(ToolStripItem item in strip.Items) items.Add(item.Text);
                        }
                        form.Close();
                        return;
                    }
                }
            };
            timer.Start();
            application.Run("Web Help", view);
            Assert.Empty(application.Messages);
            Assert.Equal("Web Help", items[0]);
            foreach(string text in new string[] { "Back", "Forward", "Stop", "Refresh", "Home", "Address", "Go", "Credit Links" }) Assert.Contains(text, items);
        }
    }
}
