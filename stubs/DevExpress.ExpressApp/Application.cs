// Stand-in for the application host (DevExpress.ExpressApp): modules, the application that sets
// them up, controllers, frames, views, object spaces and the model. It holds what the modules call and
// what the host needs to set them going; it is not the vendor's framework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Updating;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace DevExpress.ExpressApp {
    /// <summary>
    /// Runs the modules and hosts the views that they act on. Setup takes in the modules and the
    /// modules they require, lets each one set itself up, and collects persistent classes,
    /// controller types and updater types from their assemblies. It then opens the data layer,
    /// updates the schema, runs the updaters and commits. Frames hold controllers, and SetView
    /// deactivates them all, then activates those that match the new view. Object spaces either
    /// wrap a UnitOfWork on the application's data layer or keep their objects in a list in memory.
    /// </summary>
    public class ModuleTypeList : List<Type> {
        public ModuleTypeList(params Type[] types) : base(types) { }
    }

    public class ModuleBase {
        XafApplication application;
        public ModuleBase() { }
        public virtual string Name { get { return GetType().FullName; } }
        public virtual string Description { get { return string.Empty; } }
        public XafApplication Application { get { return application; } }
        [Obsolete("Use GetAdditionalModuleTypes")]
        public virtual Assembly[] GetRequiredModules() {
            return new Assembly[0];
        }
        public virtual IList<Assembly> GetPersistentObjectAssemblies() {
            return new Assembly[0];
        }
        public virtual ModuleTypeList GetAdditionalModuleTypes() {
            return new ModuleTypeList();
        }
        /// <summary>The controllers this module brings: every Controller class of its assembly.</summary>
        public virtual IList<Type> GetControllerTypes() {
            List<Type> result = new List<Type>();
            foreach(Type type in GetType().Assembly.GetTypes()) {
                if(typeof(Controller).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) result.Add(type);
            }
            return result;
        }
        public virtual void Setup(XafApplication application) {
            this.application = application;
        }
    }

    public enum WindowType { Any, Main, Child }
    public enum ViewType { Any, ListView, DetailView }
    public enum Nesting { Any, Root, Nested }
    public enum TargetWindow { Default, Current, NewWindow, NewModalWindow }
    public enum TemplateContext { Undefined, ApplicationWindow, View, PopupWindow }

    public class XafApplication {
        List<ModuleBase> modules = new List<ModuleBase>();
        List<Type> persistentTypes = new List<Type>();
        List<Type> controllerTypes = new List<Type>();
        List<Type> updaterTypes = new List<Type>();
        string connectionString;
        IDataLayer dataLayer;
        Dictionary model = new Dictionary();
        ShowViewStrategy showViewStrategy;
        public XafApplication() {
            showViewStrategy = new ShowViewStrategy(this);
        }
        public IList<ModuleBase> Modules { get { return modules; } }
        public string ConnectionString { get { return connectionString; } set { connectionString = value; } }
        public IDataLayer DataLayer { get { return dataLayer; } }
        public Dictionary Model { get { return model; } }
        public IList<Type> PersistentTypes { get { return persistentTypes; } }
        public IList<Type> ControllerTypes { get { return controllerTypes; } }
        public ShowViewStrategy ShowViewStrategy { get { return showViewStrategy; } set { showViewStrategy = value; } }

        bool HasModule(Type type) {
            foreach(ModuleBase module in modules) {
                if(module.GetType() == type) return true;
            }
            return false;
        }
        /// <summary>Adds the module, then the modules of its required assemblies and its additional types.</summary>
        void ExpandModule(ModuleBase module) {
            if(HasModule(module.GetType())) return;
            modules.Add(module);
#pragma warning disable 618
            foreach(Assembly assembly in module.GetRequiredModules()) {
                foreach(Type type in assembly.GetTypes()) {
                    if(typeof(ModuleBase).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null && !HasModule(type))
                        ExpandModule((ModuleBase)Activator.CreateInstance(type));
                }
            }
#pragma warning restore 618
            foreach(Type type in module.GetAdditionalModuleTypes()) {
                if(!HasModule(type)) ExpandModule((ModuleBase)Activator.CreateInstance(type));
            }
        }
        void AddPersistentTypes(Assembly assembly) {
            foreach(Type type in assembly.GetTypes()) {
                if(type.IsClass && typeof(IXPSimpleObject).IsAssignableFrom(type) && !type.IsDefined(typeof(NonPersistentAttribute), false) && !persistentTypes.Contains(type))
                    persistentTypes.Add(type);
            }
        }
        /// <summary>
        /// Expands and sets up the modules, collects their persistent classes, controllers and
        /// updaters, opens the data file, updates the schema, runs the updaters and commits.
        /// </summary>
        public void Setup() {
            foreach(ModuleBase module in new List<ModuleBase>(modules)) {
                modules.Remove(module);
                ExpandModule(module);
            }
            foreach(ModuleBase module in modules) {
                module.Setup(this);
                AddPersistentTypes(module.GetType().Assembly);
                foreach(Assembly assembly in module.GetPersistentObjectAssemblies()) AddPersistentTypes(assembly);
                foreach(Type type in module.GetControllerTypes()) {
                    if(!controllerTypes.Contains(type)) controllerTypes.Add(type);
                }
                foreach(Type type in module.GetType().Assembly.GetTypes()) {
                    if(typeof(ModuleUpdater).IsAssignableFrom(type) && !type.IsAbstract && !updaterTypes.Contains(type)) updaterTypes.Add(type);
                }
            }
            dataLayer = connectionString == null ? new SimpleDataLayer(new ReflectionDictionary(), null) : XpoDefault.GetDataLayer(connectionString);
            UnitOfWork session = new UnitOfWork(dataLayer);
            List<XPClassInfo> classes = new List<XPClassInfo>();
            foreach(Type type in persistentTypes) {
                XPClassInfo ci = session.Dictionary.QueryClassInfo(type);
                if(ci != null && ci.IsPersistent && !type.IsAbstract) classes.Add(ci);
            }
            session.UpdateSchema(classes.ToArray());
            foreach(Type type in updaterTypes) {
                ModuleUpdater updater = (ModuleUpdater)Activator.CreateInstance(type, new object[] { session, new Version(0, 0, 0, 0) });
                updater.UpdateDatabaseAfterUpdateSchema();
            }
            session.CommitChanges();
        }
        public ObjectSpace CreateObjectSpace() {
            return new ObjectSpace(dataLayer);
        }
        public T CreateController<T>() where T : Controller, new() {
            T controller = new T();
            controller.SetApplication(this);
            return controller;
        }
        public List<Controller> CreateControllers() {
            List<Controller> result = new List<Controller>();
            foreach(Type type in controllerTypes) {
                Controller controller = (Controller)Activator.CreateInstance(type);
                controller.SetApplication(this);
                result.Add(controller);
            }
            return result;
        }
        public DetailView CreateDetailView(ObjectSpace objectSpace, object obj) {
            return new DetailView(this, objectSpace, obj, true);
        }
        public ListView CreateListView(ObjectSpace objectSpace, Type objectType, bool isRoot) {
            return new ListView(this, objectSpace, objectType, objectSpace.CreateCollection(objectType), isRoot);
        }
        /// <summary>The classes marked [DefaultClassOptions], for the main window's list.</summary>
        public List<Type> GetNavigationTypes() {
            List<Type> result = new List<Type>();
            foreach(Type type in persistentTypes) {
                if(type.IsDefined(typeof(DevExpress.Persistent.Base.DefaultClassOptionsAttribute), true)) result.Add(type);
            }
            result.Sort(new Comparison<Type>(CompareNames));
            return result;
        }
        static int CompareNames(Type x, Type y) {
            return string.CompareOrdinal(x.Name, y.Name);
        }
        public virtual void HandleException(Exception e) {
            throw e;
        }
    }

    /// <summary>Holds a view and the controllers that act on it.</summary>
    public class Frame {
        XafApplication application;
        List<Controller> controllers = new List<Controller>();
        View view;
        public Frame(XafApplication application, ICollection<Controller> controllers) {
            this.application = application;
            foreach(Controller controller in controllers) {
                this.controllers.Add(controller);
                controller.SetFrame(this);
            }
        }
        public XafApplication Application { get { return application; } }
        public IList<Controller> Controllers { get { return controllers; } }
        public View View { get { return view; } }
        public virtual WindowType WindowType { get { return WindowType.Any; } }
        public T GetController<T>() where T : Controller {
            foreach(Controller controller in controllers) {
                if(controller is T) return (T)controller;
            }
            return null;
        }
        /// <summary>Deactivates the controllers, sets the view and activates those that match it.</summary>
        public void SetView(View view) {
            foreach(Controller controller in controllers) controller.Deactivate();
            foreach(Controller controller in controllers) {
                ViewController viewController = controller as ViewController;
                if(viewController != null && view != null && viewController.Fits(view)) viewController.RaiseViewChanging(view);
            }
            this.view = view;
            foreach(Controller controller in controllers) {
                if(controller.Fits(this)) controller.Activate();
            }
        }
        public List<SimpleAction> GetActiveActions() {
            List<SimpleAction> result = new List<SimpleAction>();
            foreach(Controller controller in controllers) {
                if(controller.Active) result.AddRange(controller.Actions);
            }
            return result;
        }
    }

    public class Window : Frame {
        WindowType windowType;
        public Window(XafApplication application, WindowType windowType, ICollection<Controller> controllers) : base(application, controllers) {
            this.windowType = windowType;
        }
        public override WindowType WindowType { get { return windowType; } }
    }

    public class Controller : Component {
        XafApplication application;
        Frame frame;
        bool active;
        List<SimpleAction> actions = new List<SimpleAction>();
        public event EventHandler Activated;
        public Controller() { }
        public XafApplication Application { get { return application; } }
        public Frame Frame { get { return frame; } }
        public bool Active { get { return active; } }
        public IList<SimpleAction> Actions { get { return actions; } }
        internal void SetApplication(XafApplication application) {
            this.application = application;
        }
        internal void SetFrame(Frame frame) {
            this.frame = frame;
            if(application == null) application = frame.Application;
        }
        /// <summary>Registers the actions that the container holds; a null container holds none.</summary>
        public void RegisterActions(IContainer container) {
            if(container == null) return;
            foreach(IComponent component in container.Components) {
                SimpleAction action = component as SimpleAction;
                if(action != null && !actions.Contains(action)) {
                    actions.Add(action);
                    action.Controller = this;
                }
            }
        }
        internal virtual bool Fits(Frame frame) {
            return true;
        }
        internal void Activate() {
            if(active) return;
            active = true;
            OnActivated();
            if(Activated != null) Activated(this, EventArgs.Empty);
        }
        internal void Deactivate() {
            if(!active) return;
            OnDeactivating();
            active = false;
        }
        protected virtual void OnActivated() { }
        protected virtual void OnDeactivating() { }
    }

    public class ViewControllerViewChangingEventArgs : EventArgs {
        View view;
        public ViewControllerViewChangingEventArgs(View view) {
            this.view = view;
        }
        public View View { get { return view; } }
    }

    public class ViewController : Controller {
        Type targetObjectType;
        ViewType targetViewType = ViewType.Any;
        Nesting targetViewNesting = Nesting.Any;
        public ViewController() { }
        public Type TargetObjectType { get { return targetObjectType; } set { targetObjectType = value; } }
        public ViewType TargetViewType { get { return targetViewType; } set { targetViewType = value; } }
        public Nesting TargetViewNesting { get { return targetViewNesting; } set { targetViewNesting = value; } }
        public View View { get { return Frame == null ? null : Frame.View; } }
        public ObjectSpace ObjectSpace { get { return View == null ? null : View.ObjectSpace; } }
        internal bool Fits(View view) {
            if(targetObjectType != null && (view.ObjectType == null || !targetObjectType.IsAssignableFrom(view.ObjectType))) return false;
            if(targetViewType == ViewType.ListView && !(view is ListView)) return false;
            if(targetViewType == ViewType.DetailView && !(view is DetailView)) return false;
            if(targetViewNesting == Nesting.Root && !view.IsRoot) return false;
            if(targetViewNesting == Nesting.Nested && view.IsRoot) return false;
            return true;
        }
        internal override bool Fits(Frame frame) {
            return frame.View != null && Fits(frame.View);
        }
        internal void RaiseViewChanging(View view) {
            OnViewChanging(new ViewControllerViewChangingEventArgs(view));
        }
        protected virtual void OnViewChanging(ViewControllerViewChangingEventArgs args) { }
    }

    public class WindowController : Controller {
        WindowType targetWindowType = WindowType.Any;
        public WindowController() { }
        public WindowType TargetWindowType { get { return targetWindowType; } set { targetWindowType = value; } }
        internal override bool Fits(Frame frame) {
            return targetWindowType == WindowType.Any || targetWindowType == frame.WindowType;
        }
    }

    /// <summary>A unit of work on the data layer.</summary>
    public class ObjectSpace : IDisposable {
        UnitOfWork session;
        protected ObjectSpace() { }
        public ObjectSpace(IDataLayer dataLayer) {
            session = new UnitOfWork(dataLayer);
        }
        public Session Session { get { return session; } }
        public virtual ICollection CreateCollection(Type objectType) {
            return new XPCollection(session, objectType);
        }
        public virtual object CreateObject(Type objectType) {
            return Activator.CreateInstance(objectType, new object[] { session });
        }
        public virtual void SetModified(object obj) {
            session.Save(obj);
        }
        public virtual void Delete(object obj) {
            session.Delete(obj);
        }
        public virtual void CommitChanges() {
            session.CommitChanges();
        }
        public virtual void Dispose() { }
    }

    /// <summary>Objects that live only in memory and are never stored.</summary>
    public class ObjectSpaceInMemory : ObjectSpace {
        ArrayList objects = new ArrayList();
        public ObjectSpaceInMemory() { }
        public override ICollection CreateCollection(Type objectType) {
            ArrayList result = new ArrayList();
            foreach(object obj in objects) {
                if(objectType.IsInstanceOfType(obj)) result.Add(obj);
            }
            return result;
        }
        public override object CreateObject(Type objectType) {
            object result = Activator.CreateInstance(objectType);
            objects.Add(result);
            return result;
        }
        public override void SetModified(object obj) {
            if(!objects.Contains(obj)) objects.Add(obj);
        }
        public override void Delete(object obj) {
            objects.Remove(obj);
        }
        public override void CommitChanges() { }
    }

    public class ShowViewParameters {
        View createdView;
        TargetWindow targetWindow;
        TemplateContext context;
        List<Controller> controllers = new List<Controller>();
        public ShowViewParameters() { }
        public ShowViewParameters(View createdView) {
            this.createdView = createdView;
        }
        public View CreatedView { get { return createdView; } set { createdView = value; } }
        public TargetWindow TargetWindow { get { return targetWindow; } set { targetWindow = value; } }
        public TemplateContext Context { get { return context; } set { context = value; } }
        public IList Controllers { get { return controllers; } }
    }

    public class ShowViewSource {
        Frame sourceFrame;
        SimpleAction sourceAction;
        public ShowViewSource(Frame sourceFrame, SimpleAction sourceAction) {
            this.sourceFrame = sourceFrame;
            this.sourceAction = sourceAction;
        }
        public Frame SourceFrame { get { return sourceFrame; } }
        public SimpleAction SourceAction { get { return sourceAction; } }
    }

    /// <summary>Messages for cells, by object and property.</summary>
    public class ErrorMessages {
        Dictionary<object, Dictionary<string, string>> messages = new Dictionary<object, Dictionary<string, string>>();
        public ErrorMessages() { }
        public void AddMessage(string propertyName, object target, string message) {
            if(!messages.ContainsKey(target)) messages[target] = new Dictionary<string, string>();
            messages[target][propertyName] = message;
        }
        public string GetMessage(string propertyName, object target) {
            Dictionary<string, string> byProperty;
            string message;
            if(target != null && messages.TryGetValue(target, out byProperty) && byProperty.TryGetValue(propertyName, out message)) return message;
            return null;
        }
    }

    /// <summary>A node of the application model: a name, attributes and child nodes.</summary>
    public class DictionaryNode {
        string name;
        Dictionary<string, string> attributes = new Dictionary<string, string>();
        List<DictionaryNode> childNodes = new List<DictionaryNode>();
        public DictionaryNode(string name) {
            this.name = name;
        }
        public string Name { get { return name; } }
        public IList<DictionaryNode> ChildNodes { get { return childNodes; } }
        public DictionaryNode AddChildNode(string name) {
            DictionaryNode node = new DictionaryNode(name);
            childNodes.Add(node);
            return node;
        }
        public DictionaryNode FindChildNode(string name) {
            foreach(DictionaryNode node in childNodes) {
                if(node.Name == name) return node;
            }
            return null;
        }
        /// <summary>Follows a path of node names separated by '\'; null when a node is missing.</summary>
        public DictionaryNode FindChildNodeByPath(string path) {
            DictionaryNode current = this;
            foreach(string part in path.Split('\\')) {
                current = current.FindChildNode(part);
                if(current == null) return null;
            }
            return current;
        }
        public string GetAttributeValue(string name) {
            string value;
            return attributes.TryGetValue(name, out value) ? value : string.Empty;
        }
        public void SetAttribute(string name, string value) {
            attributes[name] = value;
        }
    }

    public class Dictionary {
        DictionaryNode rootNode = new DictionaryNode("Application");
        public Dictionary() { }
        public DictionaryNode RootNode { get { return rootNode; } }
    }
}

namespace DevExpress.ExpressApp.Actions {
    public enum SelectionDependencyType { Independent, RequireSingleObject, RequireMultipleObjects }

    public class SimpleActionExecuteEventArgs : EventArgs {
        SimpleAction action;
        IList selectedObjects;
        public SimpleActionExecuteEventArgs(SimpleAction action, IList selectedObjects) {
            this.action = action;
            this.selectedObjects = selectedObjects;
        }
        public SimpleAction Action { get { return action; } }
        public IList SelectedObjects { get { return selectedObjects; } }
    }
    public delegate void SimpleActionExecuteEventHandler(object sender, SimpleActionExecuteEventArgs e);

    /// <summary>A button of a window. Execute errors go to the application's HandleException.</summary>
    public class SimpleAction : Component {
        string id;
        string caption;
        string category;
        Controller controller;
        SelectionDependencyType contextKind;
        public event SimpleActionExecuteEventHandler Execute;
        public SimpleAction(IContainer container) {
            if(container != null) container.Add(this);
        }
        public SimpleAction(object owner, string id, string category) {
            this.controller = owner as Controller;
            this.id = id;
            this.caption = id;
            this.category = category;
        }
        public string Id { get { return id; } set { id = value; } }
        public string Caption { get { return caption; } set { caption = value; } }
        public string Category { get { return category; } }
        public SelectionDependencyType ContextKind { get { return contextKind; } set { contextKind = value; } }
        public Controller Controller { get { return controller; } set { controller = value; } }
        public void DoExecute(IList selectedObjects) {
            try {
                if(Execute != null) Execute(this, new SimpleActionExecuteEventArgs(this, selectedObjects));
            } catch(Exception e) {
                if(controller == null || controller.Application == null) throw;
                controller.Application.HandleException(e);
            }
        }
    }
}

namespace DevExpress.ExpressApp.Updating {
    public class ModuleUpdater {
        Session session;
        Version currentDBVersion;
        public ModuleUpdater(Session session, Version currentDBVersion) {
            this.session = session;
            this.currentDBVersion = currentDBVersion;
        }
        public Session Session { get { return session; } }
        public Version CurrentDBVersion { get { return currentDBVersion; } }
        public virtual void UpdateDatabaseAfterUpdateSchema() { }
    }
}

namespace DevExpress.ExpressApp.Utils {
    public static class CaptionHelper {
        /// <summary>
        /// Captions are kept only in this static dictionary, keyed by the group and item joined
        /// with a backslash. It starts empty, so GetLocalizedText gives the default text until
        /// SetLocalizedText has run. XAF reads captions from the localization nodes of the
        /// application model instead.
        /// </summary>
        static Dictionary<string, string> captions = new Dictionary<string, string>();
        /// <summary>The caption set for the group and item, else the default text.</summary>
        public static string GetLocalizedText(string group, string itemName, string defaultText) {
            string text;
            return captions.TryGetValue(group + "\\" + itemName, out text) ? text : defaultText;
        }
        public static void SetLocalizedText(string group, string itemName, string text) {
            captions[group + "\\" + itemName] = text;
        }
    }
}

namespace DevExpress.ExpressApp.Localization {
    public enum ExceptionId { MainDemoModelDoesNotContainPath }

    public class SystemExceptionResourceLocalizer {
        public virtual string GetLocalizedString(ExceptionId id) {
            switch(id) {
                case ExceptionId.MainDemoModelDoesNotContainPath: return "The application model does not contain the '{0}' path.";
                default: return id.ToString();
            }
        }
    }

    public class ExceptionLocalizerTemplate<TLocalizer, TId> where TLocalizer : SystemExceptionResourceLocalizer, new() {
        public static string GetExceptionMessage(TId id, params object[] args) {
            string format = new TLocalizer().GetLocalizedString((ExceptionId)(object)id);
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, format, args);
        }
    }
}

namespace DevExpress.ExpressApp.Validation.DiagnosticViews {
    /// <summary>A row of the validation diagnostic list: a context and its result.</summary>
    public class ContextValidationResult {
        public ContextValidationResult() { }
    }
}
