// Stand-in for the Windows application host and its grid (DevExpress.ExpressApp.Win,
// DevExpress.ExpressApp.Win.Editors, DevExpress.XtraGrid.Views.Grid): a plain WinForms main window
// and a DataGridView-backed grid that keeps the options 003 sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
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
    /// members on the right, and a button for each active action on top.
    /// </summary>
    public class MainForm : Form {
        WinApplication application;
        ListBox classes = new ListBox();
        Panel center = new Panel();
        PropertyGrid properties = new PropertyGrid();
        FlowLayoutPanel buttons = new FlowLayoutPanel();
        ListView view;
        public MainForm(WinApplication application) {
            this.application = application;
            Text = "Back end";
            Width = 1100;
            Height = 650;
            classes.Dock = DockStyle.Left;
            classes.Width = 180;
            classes.DisplayMember = "Name";
            center.Dock = DockStyle.Fill;
            properties.Dock = DockStyle.Right;
            properties.Width = 360;
            buttons.Dock = DockStyle.Top;
            buttons.Height = 34;
            Controls.Add(center);
            Controls.Add(properties);
            Controls.Add(classes);
            Controls.Add(buttons);
            foreach(Type type in application.GetNavigationTypes()) classes.Items.Add(type);
            classes.SelectedIndexChanged += new EventHandler(classes_SelectedIndexChanged);
            if(classes.Items.Count > 0) classes.SelectedIndex = 0;
        }
        public ListView View { get { return view; } }
        public ListBox Classes { get { return classes; } }
        void classes_SelectedIndexChanged(object sender, EventArgs e) {
            view = application.ShowListView((Type)classes.SelectedItem);
            center.Controls.Clear();
            Control list = view.Control;
            list.Dock = DockStyle.Fill;
            center.Controls.Add(list);
            view.Editor.SelectionChanged += new EventHandler(Editor_SelectionChanged);
            buttons.Controls.Clear();
            foreach(SimpleAction action in application.MainWindow.GetActiveActions()) {
                Button button = new Button();
                button.Text = action.Caption;
                button.AutoSize = true;
                button.Tag = action;
                button.Click += new EventHandler(button_Click);
                buttons.Controls.Add(button);
            }
            Editor_SelectionChanged(null, EventArgs.Empty);
        }
        void button_Click(object sender, EventArgs e) {
            ((SimpleAction)((Button)sender).Tag).DoExecute(view.SelectedObjects);
            properties.Refresh();
        }
        void Editor_SelectionChanged(object sender, EventArgs e) {
            object current = view.CurrentObject;
            properties.SelectedObject = current == null ? null : new ObjectEditWrapper(view.ObjectSpace, current);
        }
    }

    /// <summary>
    /// The persistent members of an object as the metadata lists them, public fields included;
    /// a reference is chosen from the existing objects of its class.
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
        public object GetPropertyOwner(PropertyDescriptor pd) { return obj; }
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
            public override Type ComponentType { get { return typeof(ObjectEditWrapper); } }
            public override object GetValue(object component) {
                return base.GetValue(((ObjectEditWrapper)component).Object);
            }
            public override void SetValue(object component, object value) {
                base.SetValue(((ObjectEditWrapper)component).Object, value);
            }
        }

        class ReferenceConverter : TypeConverter {
            ObjectSpace objectSpace;
            Type type;
            public ReferenceConverter(ObjectSpace objectSpace, Type type) {
                this.objectSpace = objectSpace;
                this.type = type;
            }
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                ArrayList values = new ArrayList();
                values.Add(null);
                foreach(object item in objectSpace.CreateCollection(type)) values.Add(item);
                return new StandardValuesCollection(values);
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
            OnControlsCreated();
            return grid;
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
        public bool ShowFooter { get { return showFooter; } set { showFooter = value; } }
        public bool ShowPreview { get { return showPreview; } set { showPreview = value; } }
        public bool AutoCalcPreviewLineCount { get { return autoCalcPreviewLineCount; } set { autoCalcPreviewLineCount = value; } }
    }

    public class GridOptionsBehavior {
        bool autoExpandAllGroups;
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
            set { groupIndex = value; view.ApplyGrouping(); }
        }
    }

    public class GridColumnCollection {
        GridView view;
        Dictionary<string, GridColumn> columns = new Dictionary<string, GridColumn>();
        internal GridColumnCollection(GridView view) {
            this.view = view;
        }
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
            ApplyErrors();
        }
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
