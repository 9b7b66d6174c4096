/*
 * View controller that adds a "Web Help" action; running it opens an object space and shows a
 * modal WebForm, disposing both when the dialog closes.
 */
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo;


namespace TorbeTec.Module
{
    public class Web : ViewController
    {
        private SimpleAction simpleAction1;
        private System.ComponentModel.IContainer components;

        public Web()
        {
            InitializeComponent();
            // RegisterActions runs after InitializeComponent so the action already sits in the
            // container it registers.
            RegisterActions(components);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.simpleAction1 = new SimpleAction(this.components);
            this.simpleAction1.Caption = "Web Help";
            this.simpleAction1.Id = "simpleAction1";
            this.simpleAction1.Execute += new SimpleActionExecuteEventHandler(this.simpleAction1_Execute);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the container also disposes the action it owns.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void simpleAction1_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            using (ObjectSpace space = Application.CreateObjectSpace()) 
            { 
                space.CreateCollection(typeof(Agency)); 
                using (WebForm form = new WebForm()) 
                { 
                    // ShowDialog blocks until the form closes; then both using blocks dispose the
                    // form and the object space.
                    form.ShowDialog(); 
                } 
            }
        }
    }
}
