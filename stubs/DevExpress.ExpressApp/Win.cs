// Stand-in for the Windows application host and its grid (DevExpress.ExpressApp.Win,
// DevExpress.ExpressApp.Win.Editors, DevExpress.XtraGrid.Views.Grid): a plain WinForms main window
// and a DataGridView-backed grid that keeps the options the validation window sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.ExpressApp.Win {
    public class CustomHandleExceptionEventArgs : EventArgs {
        Exception exception;
        bool handled;
        public CustomHandleExceptionEventArgs(Exception exception) {
            this.exception = exception;
        }
        public Exception Exception { get { return exception; } }
        public bool Handled { get { return handled; } set { handled = value; } }
    }

    public class WinApplication : XafApplication {
        Window mainWindow;
        public event EventHandler<CustomHandleExceptionEventArgs> CustomHandleException;
        public WinApplication() { }
        public Window MainWindow { get { return mainWindow; } }
        /// <summary>Raises CustomHandleException, and shows a message box if nobody handled it.</summary>
        public override void HandleException(Exception e) {
            CustomHandleExceptionEventArgs args = new CustomHandleExceptionEventArgs(e);
            if(CustomHandleException != null) CustomHandleException(this, args);
            if(!args.Handled) ShowErrorMessage(e.Message);
        }
        protected virtual void ShowErrorMessage(string message) {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>The main window's frame, with its window controllers active.</summary>
        public Window CreateMainWindow() {
            mainWindow = new Window(this, WindowType.Main, CreateControllers());
            mainWindow.SetView(null);
            return mainWindow;
        }
        /// <summary>Shows the main list of a class in the main window's frame.</summary>
        public ListView ShowListView(Type objectType) {
            ListView view = CreateListView(CreateObjectSpace(), objectType, true);
            mainWindow.SetView(view);
            return view;
        }
        public void Start() {
            CreateMainWindow();
            System.Windows.Forms.Application.Run(new MainForm(this));
        }
    }

    /// <summary>
    /// The classes on the left, the chosen class's objects in the middle, the current object's
    /// members on the right, and a button for each active action on top. Under the list, a tab for
    /// each association collection of the current object opens a nested list view in a frame of
    /// its own, with its buttons and a pane for its current item.
    /// </summary>
    public class MainForm : Form {
        WinApplication application;
        ListBox classes = new ListBox();
        Panel center = new Panel();
        TabControl collections = new TabControl();
        PropertyGrid properties = new PropertyGrid();
        FlowLayoutPanel buttons = new FlowLayoutPanel();
        ListView view;
        object owner;
        public MainForm(WinApplication application) {
            this.application = application;
            Text = "Back end";
            Width = 1200;
            Height = 700;
            classes.Dock = DockStyle.Left;
            classes.Width = 180;
            classes.DisplayMember = "Name";
            center.Dock = DockStyle.Fill;
            collections.Dock = DockStyle.Bottom;
            collections.Height = 300;
            collections.SelectedIndexChanged += new EventHandler(collections_SelectedIndexChanged);
            properties.Dock = DockStyle.Right;
            properties.Width = 360;
            buttons.Dock = DockStyle.Top;
            buttons.Height = 34;
            Controls.Add(center);
            Controls.Add(collections);
            Controls.Add(properties);
            Controls.Add(classes);
            Controls.Add(buttons);
            foreach(Type type in application.GetNavigationTypes()) classes.Items.Add(type);
            classes.SelectedIndexChanged += new EventHandler(classes_SelectedIndexChanged);
            if(classes.Items.Count > 0) classes.SelectedIndex = 0;
        }
        public ListView View { get { return view; } }
        public ListBox Classes { get { return classes; } }
        public PropertyGrid Pane { get { return properties; } }
        public TabControl Collections { get { return collections; } }
        void classes_SelectedIndexChanged(object sender, EventArgs e) {
            view = application.ShowListView((Type)classes.SelectedItem);
            center.Controls.Clear();
            Control list = view.Control;
            list.Dock = DockStyle.Fill;
            center.Controls.Add(list);
            view.Editor.SelectionChanged += new EventHandler(Editor_SelectionChanged);
            AddButtons(buttons, application.MainWindow);
            owner = null;
            Editor_SelectionChanged(null, EventArgs.Empty);
        }
        void AddButtons(FlowLayoutPanel panel, Frame frame) {
            panel.Controls.Clear();
            foreach(SimpleAction action in frame.GetActiveActions()) {
                Button button = new Button();
                button.Text = action.Caption;
                button.AutoSize = true;
                button.Tag = action;
                button.Click += new EventHandler(button_Click);
                panel.Controls.Add(button);
            }
        }
        /// <summary>Runs the action on the selection of its frame's view, then shows the panes' values again.</summary>
        void button_Click(object sender, EventArgs e) {
            SimpleAction action = (SimpleAction)((Button)sender).Tag;
            action.DoExecute(action.Controller.Frame.View.SelectedObjects);
            foreach(Control control in ((Button)sender).Parent.Parent.Controls) {
                if(control is PropertyGrid) control.Refresh();
            }
        }
        void Editor_SelectionChanged(object sender, EventArgs e) {
            object current = view.CurrentObject;
            properties.SelectedObject = current == null ? null : new ObjectEditWrapper(view.ObjectSpace, current);
            if(current == null || !ReferenceEquals(current, owner)) {
                owner = null;
                collections.TabPages.Clear();
                if(current == null) return;
                owner = current;
                foreach(XPMemberInfo member in view.ObjectSpace.Session.GetClassInfo(current).CollectionProperties) {
                    if(!member.IsAssociation) continue;
                    TabPage page = new TabPage(member.Name);
                    page.Tag = member;
                    collections.TabPages.Add(page);
                }
                collections_SelectedIndexChanged(null, EventArgs.Empty);
            }
        }
        /// <summary>The opened tab gets its nested list view once: New in it links the new item to the owner. Tabs being cleared get none.</summary>
        void collections_SelectedIndexChanged(object sender, EventArgs e) {
            TabPage page = collections.SelectedTab;
            if(page == null || owner == null || page.Controls.Count > 0) return;
            XPMemberInfo member = (XPMemberInfo)page.Tag;
            ListView nested = new ListView(application, view.ObjectSpace, member.CollectionElementType.ClassType, (IEnumerable)member.GetValue(owner), false);
            Frame frame = new Frame(application, application.CreateControllers());
            frame.SetView(nested);
            Control list = nested.Control;
            list.Dock = DockStyle.Fill;
            PropertyGrid pane = new PropertyGrid();
            pane.Dock = DockStyle.Right;
            pane.Width = 300;
            list.Tag = pane;
            FlowLayoutPanel nestedButtons = new FlowLayoutPanel();
            nestedButtons.Dock = DockStyle.Top;
            nestedButtons.Height = 34;
            AddButtons(nestedButtons, frame);
            page.Controls.Add(list);
            page.Controls.Add(pane);
            page.Controls.Add(nestedButtons);
            nested.Editor.SelectionChanged += new EventHandler(nested_SelectionChanged);
            nested_SelectionChanged(nested.Editor, EventArgs.Empty);
        }
        void nested_SelectionChanged(object sender, EventArgs e) {
            GridListEditor editor = (GridListEditor)sender;
            IList selected = editor.SelectedObjects;
            PropertyGrid pane = (PropertyGrid)editor.GridView.Grid.Tag;
            pane.SelectedObject = selected.Count == 0 ? null : new ObjectEditWrapper(view.ObjectSpace, selected[0]);
        }
    }

    /// <summary>
    /// The persistent members of an object as the metadata lists them, public fields included;
    /// a reference is chosen from the existing objects of its class. The wrapper owns its members,
    /// so a property grid reads and writes them through it.
    /// </summary>
    public class ObjectEditWrapper : ICustomTypeDescriptor {
        ObjectSpace objectSpace;
        object obj;
        public ObjectEditWrapper(ObjectSpace objectSpace, object obj) {
            this.objectSpace = objectSpace;
            this.obj = obj;
        }
        public object Object { get { return obj; } }
        public PropertyDescriptorCollection GetProperties() {
            XPClassInfo ci = objectSpace.Session.GetClassInfo(obj);
            PropertyDescriptorCollection result = new PropertyDescriptorCollection(null);
            foreach(XPMemberInfo member in ci.PersistentProperties) {
                if(member.IsPublic && !member.IsKey) result.Add(new MemberDescriptor(objectSpace, ci, member.Name));
            }
            return result;
        }
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) { return GetProperties(); }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
        public AttributeCollection GetAttributes() { return AttributeCollection.Empty; }
        public string GetClassName() { return obj.GetType().Name; }
        public string GetComponentName() { return null; }
        public TypeConverter GetConverter() { return new TypeConverter(); }
        public EventDescriptor GetDefaultEvent() { return null; }
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(Type editorBaseType) { return null; }
        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }

        class MemberDescriptor : XPMemberDescriptor {
            ObjectSpace objectSpace;
            public MemberDescriptor(ObjectSpace objectSpace, XPClassInfo ci, string name) : base(objectSpace.Session, ci, name) {
                this.objectSpace = objectSpace;
            }
            public override TypeConverter Converter {
                get {
                    if(Member.ReferenceType != null) return new ReferenceConverter(objectSpace, Member.MemberType);
                    return base.Converter;
                }
            }
            public override object GetEditor(Type editorBaseType) {
                if(Member.ReferenceType != null && editorBaseType == typeof(UITypeEditor)) return new ReferenceEditor(objectSpace, Member.MemberType);
                return base.GetEditor(editorBaseType);
            }
            public override Type ComponentType { get { return typeof(ObjectEditWrapper); } }
            public override object GetValue(object component) {
                return base.GetValue(((ObjectEditWrapper)component).Object);
            }
            public override void SetValue(object component, object value) {
                base.SetValue(((ObjectEditWrapper)component).Object, value);
            }
        }

        /// <summary>
        /// Drops down the existing objects of the class by their display text; the item picked is
        /// the object set, even when two items show the same text.
        /// </summary>
        class ReferenceEditor : UITypeEditor {
            ObjectSpace objectSpace;
            Type type;
            IWindowsFormsEditorService service;
            public ReferenceEditor(ObjectSpace objectSpace, Type type) {
                this.objectSpace = objectSpace;
                this.type = type;
            }
            public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) { return UITypeEditorEditStyle.DropDown; }
            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
                service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                ListBox list = new ListBox();
                list.Items.Add(new Choice(null));
                foreach(object item in objectSpace.CreateCollection(type)) list.Items.Add(new Choice(item));
                list.Click += new EventHandler(list_Click);
                service.DropDownControl(list);
                return list.SelectedItem == null ? value : ((Choice)list.SelectedItem).Value;
            }
            void list_Click(object sender, EventArgs e) {
                service.CloseDropDown();
            }
        }

        class Choice {
            object value;
            public Choice(object value) {
                this.value = value;
            }
            public object Value { get { return value; } }
            public override string ToString() {
                return DevExpress.Persistent.Base.ReflectionHelper.GetObjectDisplayText(value);
            }
        }

        class ReferenceConverter : TypeConverter {
            ObjectSpace objectSpace;
            Type type;
            public ReferenceConverter(ObjectSpace objectSpace, Type type) {
                this.objectSpace = objectSpace;
                this.type = type;
            }
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(string); }
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
                foreach(object item in objectSpace.CreateCollection(type)) {
                    if(DevExpress.Persistent.Base.ReflectionHelper.GetObjectDisplayText(item) == (string)value) return item;
                }
                return null;
            }
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
                if(destinationType == typeof(string)) return value == null ? string.Empty : DevExpress.Persistent.Base.ReflectionHelper.GetObjectDisplayText(value);
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}

namespace DevExpress.ExpressApp.Win.Editors {
    /// <summary>A list editor on the grid stand-in; ControlsCreated is raised once the grid exists.</summary>
    public class GridListEditor : ListEditor {
        ListView view;
        GridView gridView;
        public GridListEditor(ListView view) {
            this.view = view;
        }
        public GridView GridView { get { return gridView; } }
        public IEnumerable DataSource { get { return view.CollectionSource; } }
        public override IList SelectedObjects {
            get {
                ArrayList result = new ArrayList();
                if(gridView != null) {
                    foreach(DataGridViewRow row in gridView.Grid.SelectedRows) {
                        if(row.DataBoundItem != null) result.Add(row.DataBoundItem);
                    }
                    if(result.Count == 0 && gridView.Grid.CurrentRow != null && gridView.Grid.CurrentRow.DataBoundItem != null) result.Add(gridView.Grid.CurrentRow.DataBoundItem);
                }
                return result;
            }
        }
        public override Control CreateControls() {
            DataGridView grid = new DataGridView();
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.BindingContext = new BindingContext();
            gridView = new GridView(grid);
            gridView.SetData(view.CollectionSource);
            grid.SelectionChanged += new EventHandler(grid_SelectionChanged);
            grid.CellDoubleClick += new DataGridViewCellEventHandler(grid_CellDoubleClick);
            grid.CellFormatting += new DataGridViewCellFormattingEventHandler(grid_CellFormatting);
            OnControlsCreated();
            return grid;
        }
        /// <summary>An enum value that names no member, such as a new document's type, shows as its number.</summary>
        void grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
            if(e.Value is Enum && !Enum.IsDefined(e.Value.GetType(), e.Value)) {
                e.Value = Convert.ToInt64(e.Value).ToString();
                e.FormattingApplied = true;
            }
        }
        void grid_SelectionChanged(object sender, EventArgs e) {
            OnSelectionChanged();
        }
        void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            ProcessSelectedItem();
        }
        public override void Refresh(object selected) {
            if(gridView == null) return;
            gridView.SetData(view.CollectionSource);
            gridView.Select(selected);
            OnSelectionChanged();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid {
    using DevExpress.ExpressApp;

    public class GridOptionsView {
        GridView view;
        bool showFooter = true;
        bool showPreview;
        bool autoCalcPreviewLineCount;
        internal GridOptionsView(GridView view) {
            this.view = view;
        }
        /// <summary>Applied as the grid's row headers.</summary>
        public bool ShowIndicator {
            get { return view.Grid.RowHeadersVisible; }
            set { view.Grid.RowHeadersVisible = value; }
        }
        /// <summary>
        /// ShowFooter is only stored in this stub and no footer is ever drawn, unlike the XtraGrid
        /// view, which shows a footer panel under the rows when this is on.
        /// </summary>
        public bool ShowFooter { get { return showFooter; } set { showFooter = value; } }
        /// <summary>
        /// ShowPreview and AutoCalcPreviewLineCount are only stored here, and PreviewFieldName is
        /// never read. The XtraGrid view shows a preview section under each row when ShowPreview is
        /// on; this stub shows none.
        /// </summary>
        public bool ShowPreview { get { return showPreview; } set { showPreview = value; } }
        public bool AutoCalcPreviewLineCount { get { return autoCalcPreviewLineCount; } set { autoCalcPreviewLineCount = value; } }
    }

    public class GridOptionsBehavior {
        bool autoExpandAllGroups;
        /// <summary>
        /// AutoExpandAllGroups is only stored: this stub makes no group rows, so there is nothing
        /// to expand.
        /// </summary>
        public bool AutoExpandAllGroups { get { return autoExpandAllGroups; } set { autoExpandAllGroups = value; } }
    }

    public class GridColumn {
        GridView view;
        string fieldName;
        int groupIndex = -1;
        internal GridColumn(GridView view, string fieldName) {
            this.view = view;
            this.fieldName = fieldName;
        }
        public string FieldName { get { return fieldName; } }
        /// <summary>A column with GroupIndex 0 or more orders the rows by its values.</summary>
        public int GroupIndex {
            get { return groupIndex; }
            // In XtraGrid, a GroupIndex of 0 or more builds group rows, and several grouped
            // columns nest by their indexes. Here, setting it only rebinds the grid. Bind then
            // orders the rows by the first column it finds with an index of 0 or more, and no
            // group rows appear.
            set { groupIndex = value; view.ApplyGrouping(); }
        }
    }

    public class GridColumnCollection {
        GridView view;
        Dictionary<string, GridColumn> columns = new Dictionary<string, GridColumn>();
        internal GridColumnCollection(GridView view) {
            this.view = view;
        }
        /// <summary>
        /// The XtraGrid column collection gives null for a field name it has no column for. This
        /// stub instead creates a column for any name asked and keeps it, so setting options never
        /// fails on an unknown field.
        /// </summary>
        public GridColumn this[string fieldName] {
            get {
                GridColumn column;
                if(!columns.TryGetValue(fieldName, out column)) {
                    column = new GridColumn(view, fieldName);
                    columns[fieldName] = column;
                }
                return column;
            }
        }
        internal ICollection<GridColumn> All { get { return columns.Values; } }
    }

    /// <summary>The grid stand-in over a DataGridView.</summary>
    public class GridView {
        DataGridView grid;
        IList data = new ArrayList();
        GridOptionsView optionsView;
        GridOptionsBehavior optionsBehavior = new GridOptionsBehavior();
        GridColumnCollection columns;
        ErrorMessages errorMessages;
        string previewFieldName;
        public GridView(DataGridView grid) {
            this.grid = grid;
            optionsView = new GridOptionsView(this);
            columns = new GridColumnCollection(this);
            grid.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(grid_DataBindingComplete);
        }
        public DataGridView Grid { get { return grid; } }
        public GridOptionsView OptionsView { get { return optionsView; } }
        public GridOptionsBehavior OptionsBehavior { get { return optionsBehavior; } }
        public GridColumnCollection Columns { get { return columns; } }
        public string PreviewFieldName { get { return previewFieldName; } set { previewFieldName = value; } }
        /// <summary>Applied as the error text of the matching cells.</summary>
        public ErrorMessages ErrorMessages {
            get { return errorMessages; }
            set { errorMessages = value; ApplyErrors(); }
        }
        /// <summary>The rows' objects in display order.</summary>
        public IList Rows {
            get {
                ArrayList result = new ArrayList();
                foreach(DataGridViewRow row in grid.Rows) result.Add(row.DataBoundItem);
                return result;
            }
        }
        internal void SetData(IList source) {
            data = new ArrayList();
            foreach(object item in source) data.Add(item);
            Bind();
        }
        void Bind() {
            ArrayList rows = new ArrayList(data);
            foreach(GridColumn column in columns.All) {
                if(column.GroupIndex >= 0) {
                    rows = SortBy(rows, column.FieldName);
                    break;
                }
            }
            grid.DataSource = null;
            grid.DataSource = rows;
        }
        /// <summary>The grid makes its rows anew when it binds, and again when its window is shown.</summary>
        void grid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e) {
            ApplyErrors();
        }
        /// <summary>
        /// Rows are ordered by the text of the field's value under the current culture, whereas
        /// XtraGrid orders by the value itself. For example, values 9 and 10 come out as "10" then
        /// "9". Rows with equal text keep their original order. A row lacking the field, or with a
        /// null value, counts as empty text and sorts first.
        /// </summary>
        static ArrayList SortBy(ArrayList rows, string fieldName) {
            List<KeyValuePair<string, object>> keyed = new List<KeyValuePair<string, object>>();
            foreach(object row in rows) {
                PropertyDescriptor property = TypeDescriptor.GetProperties(row).Find(fieldName, false);
                object value = property == null ? null : property.GetValue(row);
                keyed.Add(new KeyValuePair<string, object>(value == null ? string.Empty : value.ToString(), row));
            }
            ArrayList result = new ArrayList();
            List<string> order = new List<string>();
            foreach(KeyValuePair<string, object> pair in keyed) {
                if(!order.Contains(pair.Key)) order.Add(pair.Key);
            }
            order.Sort(StringComparer.CurrentCulture);
            foreach(string key in order) {
                foreach(KeyValuePair<string, object> pair in keyed) {
                    if(pair.Key == key) result.Add(pair.Value);
                }
            }
            return result;
        }
        internal void ApplyGrouping() {
            Bind();
        }
        void ApplyErrors() {
            if(errorMessages == null) return;
            foreach(DataGridViewRow row in grid.Rows) {
                foreach(DataGridViewCell cell in row.Cells) {
                    string message = errorMessages.GetMessage(grid.Columns[cell.ColumnIndex].DataPropertyName, row.DataBoundItem);
                    cell.ErrorText = message == null ? string.Empty : message;
                }
            }
        }
        internal void Select(object item) {
            grid.ClearSelection();
            foreach(DataGridViewRow row in grid.Rows) {
                if(ReferenceEquals(row.DataBoundItem, item)) {
                    row.Selected = true;
                    grid.CurrentCell = row.Cells.Count > 0 ? row.Cells[0] : null;
                }
            }
        }
    }
}
