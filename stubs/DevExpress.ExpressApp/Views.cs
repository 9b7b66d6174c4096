// Stand-in for the views, list editors, system module, reports and skins of the application host
// (DevExpress.ExpressApp, DevExpress.ExpressApp.Editors, .SystemModule, .Reports, DevExpress.Skins):
// plain WinForms controls in place of the vendor's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp {
    public abstract class View {
        XafApplication application;
        ObjectSpace objectSpace;
        Type objectType;
        bool isRoot;
        Control control;
        protected View(XafApplication application, ObjectSpace objectSpace, Type objectType, bool isRoot) {
            this.application = application;
            this.objectSpace = objectSpace;
            this.objectType = objectType;
            this.isRoot = isRoot;
        }
        public XafApplication Application { get { return application; } }
        public ObjectSpace ObjectSpace { get { return objectSpace; } }
        public Type ObjectType { get { return objectType; } }
        public bool IsRoot { get { return isRoot; } }
        public abstract IList SelectedObjects { get; }
        public object CurrentObject { get { return SelectedObjects.Count > 0 ? SelectedObjects[0] : null; } }
        public Control Control {
            get {
                if(control == null) control = CreateControl();
                return control;
            }
        }
        protected abstract Control CreateControl();
    }

    public class ListView : View {
        IList collection;
        ListEditor editor;
        public ListView(XafApplication application, ObjectSpace objectSpace, Type objectType, IEnumerable collection, bool isRoot) : base(application, objectSpace, objectType, isRoot) {
            this.collection = collection as IList;
            if(this.collection == null) {
                ArrayList items = new ArrayList();
                if(collection != null) foreach(object item in collection) items.Add(item);
                this.collection = items;
            }
            // Every list here gets a GridListEditor, whereas XAF picks the list editor for a
            // ListView from the application model.
            editor = new GridListEditor(this);
        }
        public ListEditor Editor { get { return editor; } }
        public IList CollectionSource { get { return collection; } }
        public override IList SelectedObjects { get { return editor.SelectedObjects; } }
        protected override Control CreateControl() {
            return editor.CreateControls();
        }
        /// <summary>Shows the collection again, with the object selected.</summary>
        public void Refresh(object selected) {
            editor.Refresh(selected);
        }
    }

    /// <summary>
    /// One object's members as read-only rows. A list member marked with a ListPropertyEditor
    /// becomes a nested ListView in a nested frame with its own controllers.
    /// </summary>
    public class DetailView : View {
        object currentObject;
        List<Frame> nestedFrames = new List<Frame>();
        public DetailView(XafApplication application, ObjectSpace objectSpace, object currentObject, bool isRoot) : base(application, objectSpace, currentObject.GetType(), isRoot) {
            this.currentObject = currentObject;
        }
        public new object CurrentObject { get { return currentObject; } }
        public override IList SelectedObjects { get { return new object[] { currentObject }; } }
        public IList<Frame> NestedFrames { get { return nestedFrames; } }
        static bool IsListEditorMember(PropertyInfo property) {
            foreach(CustomAttribute attribute in property.GetCustomAttributes(typeof(CustomAttribute), true)) {
                if(attribute.Name == "PropertyEditorType" && attribute.Value != null && attribute.Value.EndsWith("ListPropertyEditor")) return true;
            }
            return false;
        }
        static Type GetElementType(Type listType) {
            foreach(Type type in listType.GetInterfaces()) {
                if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>)) return type.GetGenericArguments()[0];
            }
            if(listType.IsGenericType && listType.GetGenericTypeDefinition() == typeof(IList<>)) return listType.GetGenericArguments()[0];
            return typeof(object);
        }
        protected override Control CreateControl() {
            TableLayoutPanel panel = new TableLayoutPanel();
            panel.ColumnCount = 2;
            panel.AutoScroll = true;
            panel.Dock = DockStyle.Fill;
            foreach(PropertyInfo property in currentObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                if(property.GetIndexParameters().Length > 0) continue;
                object value = property.GetValue(currentObject, null);
                if(IsListEditorMember(property)) {
                    ListView nested = new ListView(Application, ObjectSpace, GetElementType(property.PropertyType), (IEnumerable)value, false);
                    Frame frame = new Frame(Application, Application.CreateControllers());
                    nestedFrames.Add(frame);
                    frame.SetView(nested);
                    Control list = nested.Control;
                    list.Dock = DockStyle.Fill;
                    panel.Controls.Add(list);
                    panel.SetColumnSpan(list, 2);
                    continue;
                }
                Label label = new Label();
                label.Text = property.Name;
                label.AutoSize = true;
                // Each member is shown as its ToString text in a read-only text box, unlike XAF,
                // whose detail views use editable property editors chosen from the application
                // model.
                TextBox text = new TextBox();
                text.ReadOnly = true;
                text.Width = 400;
                text.Text = value == null ? string.Empty : value.ToString();
                panel.Controls.Add(label);
                panel.Controls.Add(text);
            }
            return panel;
        }
    }

    /// <summary>Shows a view in a modal WinForms window with the dialog controller's buttons.</summary>
    public class ShowViewStrategy {
        XafApplication application;
        public ShowViewStrategy(XafApplication application) {
            this.application = application;
        }
        public void ShowView(ShowViewParameters parameters, ShowViewSource source) {
            List<Controller> controllers = application.CreateControllers();
            foreach(Controller controller in parameters.Controllers) controllers.Add(controller);
            Window window = new Window(application, WindowType.Child, controllers);
            window.SetView(parameters.CreatedView);
            Form form = new Form();
            form.Text = parameters.CreatedView.ObjectType.Name;
            form.Width = 800;
            form.Height = 500;
            Control content = parameters.CreatedView.Control;
            content.Dock = DockStyle.Fill;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Height = 36;
            foreach(Controller controller in parameters.Controllers) {
                SystemModule.DialogController dialog = controller as SystemModule.DialogController;
                if(dialog == null) continue;
                AddButton(buttons, dialog.CancelAction, DialogResult.Cancel, null);
                AddButton(buttons, dialog.AcceptAction, DialogResult.OK, dialog.SaveOnAccept ? parameters.CreatedView.ObjectSpace : null);
            }
            form.Controls.Add(content);
            form.Controls.Add(buttons);
            ShowForm(form, window);
        }
        static void AddButton(FlowLayoutPanel buttons, SimpleAction action, DialogResult result, ObjectSpace save) {
            if(action.Caption == null || action.Caption.Length == 0) return;
            Button button = new Button();
            button.Text = action.Caption;
            button.DialogResult = result;
            button.Tag = save;
            button.Click += new EventHandler(OnButtonClick);
            buttons.Controls.Add(button);
        }
        static void OnButtonClick(object sender, EventArgs e) {
            ObjectSpace save = ((Button)sender).Tag as ObjectSpace;
            if(save != null) save.CommitChanges();
        }
        protected virtual void ShowForm(Form form, Window window) {
            form.ShowDialog();
        }
    }
}

namespace DevExpress.ExpressApp.Editors {
    public abstract class ListEditor {
        SimpleAction processSelectedItemAction;
        public event EventHandler ControlsCreated;
        public event EventHandler SelectionChanged;
        public SimpleAction ProcessSelectedItemAction { get { return processSelectedItemAction; } set { processSelectedItemAction = value; } }
        public abstract IList SelectedObjects { get; }
        public abstract Control CreateControls();
        public abstract void Refresh(object selected);
        protected void OnControlsCreated() {
            if(ControlsCreated != null) ControlsCreated(this, EventArgs.Empty);
        }
        protected void OnSelectionChanged() {
            if(SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }
        /// <summary>What a double click does: runs ProcessSelectedItemAction on the selection.</summary>
        public void ProcessSelectedItem() {
            if(processSelectedItemAction != null) processSelectedItemAction.DoExecute(SelectedObjects);
        }
    }

    /// <summary>The editor named in [Custom("PropertyEditorType", ...)] for a nested list.</summary>
    public class ListPropertyEditor {
    }
}

namespace DevExpress.ExpressApp.SystemModule {
    public class QueryNewObjectEventArgs : EventArgs {
        Type objectType;
        public QueryNewObjectEventArgs(Type objectType) {
            this.objectType = objectType;
        }
        public Type ObjectType { get { return objectType; } }
    }

    /// <summary>
    /// New: raises QueryNewObject, then creates an object of the list's class. In a nested list the
    /// object is added to the owner's collection.
    /// </summary>
    public class NewObjectViewController : ViewController {
        IContainer components = new Container();
        SimpleAction newAction;
        public event EventHandler<QueryNewObjectEventArgs> QueryNewObject;
        public NewObjectViewController() {
            TargetViewType = ViewType.ListView;
            newAction = new SimpleAction(components);
            newAction.Id = "New";
            newAction.Caption = "New";
            newAction.Execute += new SimpleActionExecuteEventHandler(newAction_Execute);
            RegisterActions(components);
        }
        public SimpleAction NewAction { get { return newAction; } }
        void newAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            if(QueryNewObject != null) QueryNewObject(this, new QueryNewObjectEventArgs(View.ObjectType));
            object obj = ObjectSpace.CreateObject(View.ObjectType);
            if(!View.IsRoot) ((ListView)View).CollectionSource.Add(obj);
            ((ListView)View).Refresh(obj);
        }
    }

    /// <summary>
    /// Save commits the view's object space; Delete deletes the selection and commits. A list
    /// shows its objects again after either.
    /// </summary>
    public class ModificationsController : ViewController {
        IContainer components = new Container();
        SimpleAction saveAction;
        SimpleAction deleteAction;
        public ModificationsController() {
            saveAction = new SimpleAction(components);
            saveAction.Id = "Save";
            saveAction.Caption = "Save";
            saveAction.Execute += new SimpleActionExecuteEventHandler(saveAction_Execute);
            deleteAction = new SimpleAction(components);
            deleteAction.Id = "Delete";
            deleteAction.Caption = "Delete";
            deleteAction.Execute += new SimpleActionExecuteEventHandler(deleteAction_Execute);
            RegisterActions(components);
        }
        void saveAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            foreach(object obj in e.SelectedObjects) ObjectSpace.SetModified(obj);
            ObjectSpace.CommitChanges();
            ListView list = View as ListView;
            if(list != null) list.Refresh(e.SelectedObjects.Count > 0 ? e.SelectedObjects[0] : null);
        }
        void deleteAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            foreach(object obj in new ArrayList(e.SelectedObjects)) ObjectSpace.Delete(obj);
            ObjectSpace.CommitChanges();
            ListView list = View as ListView;
            if(list != null) list.Refresh(null);
        }
    }

    public class DialogController : WindowController {
        SimpleAction acceptAction = new SimpleAction(null, "DialogOK", "PopupActions");
        SimpleAction cancelAction = new SimpleAction(null, "DialogCancel", "PopupActions");
        bool saveOnAccept = true;
        public DialogController() {
            acceptAction.Caption = "OK";
            cancelAction.Caption = "Cancel";
        }
        public SimpleAction AcceptAction { get { return acceptAction; } }
        public SimpleAction CancelAction { get { return cancelAction; } }
        public bool SaveOnAccept { get { return saveOnAccept; } set { saveOnAccept = value; } }
    }

    /// <summary>The host's system module: New, Save and Delete.</summary>
    public sealed class SystemModule : ModuleBase {
        public override IList<Type> GetControllerTypes() {
            return new Type[] { typeof(NewObjectViewController), typeof(ModificationsController) };
        }
    }
}

namespace DevExpress.ExpressApp.Reports {
    using DevExpress.Persistent.BaseImpl;

    /// <summary>The reports module; it brings ReportData into the data model.</summary>
    public sealed class Module : ModuleBase {
        public override IList<Type> GetControllerTypes() {
            return new Type[0];
        }
    }

    /// <summary>A report layout kept as text. Rendering is not part of this stand-in.</summary>
    public class XafReport {
        ObjectSpace objectSpace;
        string layout;
        public XafReport() { }
        public ObjectSpace ObjectSpace { get { return objectSpace; } set { objectSpace = value; } }
        public string Layout { get { return layout; } }
        public void LoadLayout(Stream stream) {
            using(StreamReader reader = new StreamReader(stream)) {
                layout = reader.ReadToEnd();
            }
        }
    }

    /// <summary>A stored report: its name (Name and ReportName are one value) and its layout.</summary>
    public class ReportData : BaseObject {
        string name;
        string content;
        public ReportData(Session session) : base(session) { }
        public string Name {
            get { return name; }
            set { name = value; OnChanged("Name"); }
        }
        [NonPersistent]
        public string ReportName {
            get { return Name; }
            set { Name = value; }
        }
        [Size(-1)]
        public string Content {
            get { return content; }
            set { content = value; OnChanged("Content"); }
        }
        public void SaveXtraReport(XafReport report) {
            Content = report.Layout;
        }
    }
}

namespace DevExpress.Skins.Info {
    public class SkinBlobXmlCreator {
        string skinName;
        string skinPrefix;
        Assembly skinAssembly;
        public SkinBlobXmlCreator(string skinName, string skinPrefix, Assembly skinAssembly, object skinXmlDocument) {
            this.skinName = skinName;
            this.skinPrefix = skinPrefix;
            this.skinAssembly = skinAssembly;
        }
        public string SkinName { get { return skinName; } }
        public string SkinPrefix { get { return skinPrefix; } }
        public Assembly SkinAssembly { get { return skinAssembly; } }
    }
}

namespace DevExpress.Skins {
    using DevExpress.Skins.Info;

    /// <summary>The registered skins, by name.</summary>
    public class SkinManager {
        static SkinManager defaultManager = new SkinManager();
        Dictionary<string, SkinBlobXmlCreator> skins = new Dictionary<string, SkinBlobXmlCreator>();
        public static SkinManager Default { get { return defaultManager; } }
        public void RegisterSkin(SkinBlobXmlCreator creator) {
            skins[creator.SkinName] = creator;
        }
        public ICollection<string> SkinNames { get { return skins.Keys; } }
        public SkinBlobXmlCreator GetSkin(string name) {
            SkinBlobXmlCreator creator;
            return skins.TryGetValue(name, out creator) ? creator : null;
        }
    }
}

namespace DevExpress.XtraEditors {
    /// <summary>A plain WinForms form.</summary>
    public class XtraForm : Form {
        public XtraForm() { }
    }
}
