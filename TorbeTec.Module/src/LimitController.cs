/*
 * Caps how many Individual records can be created through the UI. When the view activates, the
 * controller subscribes to the frame's NewObjectViewController. Before a new object is made, it
 * counts the existing Individuals and throws when four or more already exist, so the New command
 * fails.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;

namespace TorbeTec.Module {
    public class LimitController : ViewController {
        public LimitController()
            : base() {
            InitializeComponent();
            RegisterActions(components);
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Runs on each activation and attaches the handler to the frame's NewObjectViewController.
        /// </summary>
        private void LimitController_Activated_1(object sender, EventArgs e) {
            NewObjectViewController fcontrol =
                  Frame.GetController<NewObjectViewController>();
            fcontrol.QueryNewObject += new EventHandler<QueryNewObjectEventArgs>(fcontrol_QueryNewObject);
        }

        private void fcontrol_QueryNewObject(object sender, QueryNewObjectEventArgs e) {
            // Only requests for Individual are checked. The count comes from a collection made in
            // this view's ObjectSpace. With 3 existing records the check passes and a fourth is
            // made; with 4, since 4 >= 4, it throws.
            if (e.ObjectType == typeof(Individual) && ObjectSpace.CreateCollection(typeof(Individual)).Count >= 4) {
                throw new Exception(" The TorbeTec Version Only Allows for up to 4 Users ");
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Activated hookup is set up here, so it must run in the constructor before the
        /// controller is activated.
        /// </summary>
        private void InitializeComponent() {
            this.Activated += new EventHandler(LimitController_Activated_1);
        }
    }
}
