/*
 * Shows a small web browser window for help pages. A toolbar carries history buttons, an address
 * box with a Go button, and a list of preset credit links with a second Go button. A WebBrowser
 * control fills the rest of the window. InitializeComponent builds these controls and wires each
 * button to a handler. Typed or chosen addresses go through customNavigate, which shows a blank
 * page if navigation throws. After every load, the browser's current Url is copied back into the
 * address box. A separate helper starts Notepad from the system directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.ExpressApp;

namespace TorbeTec.Module
{
    public class WebForm : DevExpress.XtraEditors.XtraForm
    {
        private System.ComponentModel.IContainer components;
        private ToolStrip toolStrip1;
        private ToolStripButton backToolStripButton;
        private ToolStripButton forwardToolStripButton;
        private ToolStripButton stopToolStripButton;
        private ToolStripButton refreshToolStripButton;
        private ToolStripButton homeToolStripButton;
        private ToolStripLabel addressToolStripLabel;
        private ToolStripTextBox addressToolStripTextBox;
        private ToolStripButton navigateToolStripButton;
        private ToolStripLabel toolStripLabel1;
        private ToolStripComboBox toolStripComboBox1;
        private ToolStripButton toolStripButton2;
        private ToolStripSeparator toolStripSeparator;
        private WebBrowser webBrowser1;

        public WebForm()
        {
            // Every handler uses fields that InitializeComponent creates, so it must run before
            // the form is shown.
            InitializeComponent();
        }

        /// <summary>
        /// Disposing the designer container also releases any components added to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components field is not assigned anywhere in this class, so the null check stops
            // Dispose from throwing. base.Dispose still runs in every case and releases the form's
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the controls are configured and resumed only at the end, so
        /// the form lays out once. The order in AddRange is the left-to-right order of the toolbar.
        /// Setting Url here makes the browser start loading the help page as soon as the form is
        /// built.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebForm));
            this.toolStrip1 = new ToolStrip();
            this.backToolStripButton = new ToolStripButton();
            this.forwardToolStripButton = new ToolStripButton();
            this.stopToolStripButton = new ToolStripButton();
            this.refreshToolStripButton = new ToolStripButton();
            this.homeToolStripButton = new ToolStripButton();
            this.addressToolStripLabel = new ToolStripLabel();
            this.addressToolStripTextBox = new ToolStripTextBox();
            this.navigateToolStripButton = new ToolStripButton();
            this.toolStripLabel1 = new ToolStripLabel();
            this.toolStripComboBox1 = new ToolStripComboBox();
            this.toolStripButton2 = new ToolStripButton();
            this.toolStripSeparator = new ToolStripSeparator();
            this.webBrowser1 = new WebBrowser();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.backToolStripButton,
                this.forwardToolStripButton,
                this.stopToolStripButton,
                this.refreshToolStripButton,
                this.homeToolStripButton,
                this.addressToolStripLabel,
                this.addressToolStripTextBox,
                this.navigateToolStripButton,
                this.toolStripLabel1,
                this.toolStripComboBox1,
                this.toolStripButton2,
                this.toolStripSeparator});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(896, 27);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // backToolStripButton
            // 
            this.backToolStripButton.Image = ((Image)(resources.GetObject("backToolStripButton.Image")));
            this.backToolStripButton.ImageScaling = ToolStripItemImageScaling.None;
            this.backToolStripButton.ImageTransparentColor = Color.Magenta;
            this.backToolStripButton.Name = "backToolStripButton";
            this.backToolStripButton.Size = new Size(48, 24);
            this.backToolStripButton.Text = "Back";
            this.backToolStripButton.Click += new EventHandler(this.backToolStripButton_Click);
            // 
            // forwardToolStripButton
            // 
            this.forwardToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.forwardToolStripButton.Image = ((Image)(resources.GetObject("forwardToolStripButton.Image")));
            this.forwardToolStripButton.ImageScaling = ToolStripItemImageScaling.None;
            this.forwardToolStripButton.ImageTransparentColor = Color.Magenta;
            this.forwardToolStripButton.Name = "forwardToolStripButton";
            this.forwardToolStripButton.Size = new Size(23, 24);
            this.forwardToolStripButton.Text = "Forward";
            this.forwardToolStripButton.Click += new EventHandler(this.forwardToolStripButton_Click);
            // 
            // stopToolStripButton
            // 
            this.stopToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.stopToolStripButton.Image = ((Image)(resources.GetObject("stopToolStripButton.Image")));
            this.stopToolStripButton.ImageScaling = ToolStripItemImageScaling.None;
            this.stopToolStripButton.ImageTransparentColor = Color.Magenta;
            this.stopToolStripButton.Name = "stopToolStripButton";
            this.stopToolStripButton.Size = new Size(23, 24);
            this.stopToolStripButton.Text = "Stop";
            this.stopToolStripButton.Click += new EventHandler(this.stopToolStripButton_Click);
            // 
            // refreshToolStripButton
            // 
            this.refreshToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.refreshToolStripButton.Image = ((Image)(resources.GetObject("refreshToolStripButton.Image")));
            this.refreshToolStripButton.ImageScaling = ToolStripItemImageScaling.None;
            this.refreshToolStripButton.ImageTransparentColor = Color.Magenta;
            this.refreshToolStripButton.Name = "refreshToolStripButton";
            this.refreshToolStripButton.Size = new Size(23, 24);
            this.refreshToolStripButton.Text = "Refresh";
            this.refreshToolStripButton.Click += new EventHandler(this.refreshToolStripButton_Click);
            // 
            // homeToolStripButton
            // 
            this.homeToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.homeToolStripButton.Image = ((Image)(resources.GetObject("homeToolStripButton.Image")));
            this.homeToolStripButton.ImageScaling = ToolStripItemImageScaling.None;
            this.homeToolStripButton.ImageTransparentColor = Color.Magenta;
            this.homeToolStripButton.Name = "homeToolStripButton";
            this.homeToolStripButton.Size = new Size(23, 24);
            this.homeToolStripButton.Text = "Home";
            this.homeToolStripButton.Click += new EventHandler(this.homeToolStripButton_Click);
            // 
            // addressToolStripLabel
            // 
            this.addressToolStripLabel.Name = "addressToolStripLabel";
            this.addressToolStripLabel.Size = new Size(46, 24);
            this.addressToolStripLabel.Text = "Address";
            // 
            // addressToolStripTextBox
            // 
            this.addressToolStripTextBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.addressToolStripTextBox.AutoCompleteSource = AutoCompleteSource.HistoryList;
            this.addressToolStripTextBox.AutoSize = false;
            this.addressToolStripTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.addressToolStripTextBox.Name = "addressToolStripTextBox";
            this.addressToolStripTextBox.Size = new Size(200, 21);
            // 
            // navigateToolStripButton
            // 
            this.navigateToolStripButton.Image = ((Image)(resources.GetObject("navigateToolStripButton.Image")));
            this.navigateToolStripButton.ImageScaling = ToolStripItemImageScaling.None;
            this.navigateToolStripButton.ImageTransparentColor = Color.Magenta;
            this.navigateToolStripButton.Name = "navigateToolStripButton";
            this.navigateToolStripButton.Size = new Size(44, 24);
            this.navigateToolStripButton.Text = "Go";
            this.navigateToolStripButton.Click += new EventHandler(this.navigateToolStripButton_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new Size(62, 24);
            this.toolStripLabel1.Text = "Credit Links";
            // 
            // toolStripComboBox1
            // 
            this.toolStripComboBox1.Items.AddRange(new object[] {
                "http://www.experian.com",
                "http://www.equifax.com",
                "http://www.truecredit.com",
                "http://www.helpsite.example",
                "http://www.AnnualCreditReport.com"});
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.Size = new Size(200, 27);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = ((Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButton2.ImageTransparentColor = Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new Size(44, 24);
            this.toolStripButton2.Text = "Go";
            this.toolStripButton2.Click += new EventHandler(this.toolStripComboBox1_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new Size(6, 27);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new Point(0, 27);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(896, 377);
            this.webBrowser1.TabIndex = 2;
            this.webBrowser1.Url = new Uri("http://www.helpsite.example/tips.htm", UriKind.Absolute);
            this.webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.WebBrowser1_DocumentCompleted);
            // 
            // WebForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(896, 404);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "WebForm";
            this.Text = "Web Help";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Back shows both image and text; the other navigation buttons show only their image.
        /// </summary>
        private void backToolStripButton_Click(object sender, EventArgs e)
        {
            // GoBack returns false and stays on the current page when there is no earlier page;
            // that result is ignored here.
            webBrowser1.GoBack();
        }

        private void forwardToolStripButton_Click(object sender, EventArgs e)
        {
            webBrowser1.GoForward();
        }

        private void stopToolStripButton_Click(object sender, EventArgs e)
        {
            webBrowser1.Stop();
        }

        private void refreshToolStripButton_Click(object sender, EventArgs e)
        {
            webBrowser1.Refresh();
        }

        private void homeToolStripButton_Click(object sender, EventArgs e)
        {
            // No scheme is given here; the browser control resolves the bare host itself.
            webBrowser1.Navigate("www.helpsite.example/tips.htm");
        }

        private void navigateToolStripButton_Click(object sender, EventArgs e)
        {
            customNavigate(webBrowser1, addressToolStripTextBox.Text);
        }

        /// <summary>
        /// If Navigate throws for any reason, such as a badly formed address, a blank page is shown
        /// instead of an error.
        /// </summary>
        private void customNavigate(WebBrowser target, String address)
        {
            try
            {
                // Navigate starts the load asynchronously, so this catch only covers errors raised
                // by the call itself. A page that later fails to load is not caught here.
                target.Navigate(address);
            }
            catch
            {
                target.Navigate("about:blank");
            }
        }

        private void addressToolStripTextBox_Click(object sender, EventArgs e)
        {
            try
            {
                // Url can be null before the first page loads, so ToString can throw; the catch
                // then clears the page.
                addressToolStripTextBox.Text = webBrowser1.Url.ToString();
            }
            catch
            {
                webBrowser1.DocumentText = "";
            }
        }

        /// <summary>
        /// Wired to the second Go button rather than to the combo box. It navigates to the selected
        /// or typed link text.
        /// </summary>
        private void toolStripComboBox1_Click(object sender, EventArgs e)
        {
            // The combo's Text is the selected item or whatever the user typed, so any typed
            // address is also accepted.
            customNavigate(webBrowser1, toolStripComboBox1.Text);
        }

        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                // Copies the final address into the address box after each page loads, including
                // redirects.
                addressToolStripTextBox.Text = webBrowser1.Url.ToString();
            }
            catch
            {
                webBrowser1.DocumentText = "";
            }
        }

        /// <summary>
        /// The Process object is created in every case, but it is configured and started only after
        /// the file check succeeds.
        /// </summary>
        private void OpenNotepad()
        {
            /* Create an instance of a Process
             * that will store information
             * about our process */
            System.Diagnostics.Process proc;
            proc = new System.Diagnostics.Process();
            //path of notepad is into system storage concate with notepad.exe
            string path = Environment.SystemDirectory + "\\Notepad.exe";
            // Starts Notepad only if it exists in the system directory; otherwise nothing happens.
            if (System.IO.File.Exists(path)) //this line check for existace of file
            {
                //Sets the FileName property of myProcess to notepad
                proc.StartInfo.FileName = path;
                //start the process
                proc.Start();
            }
        }
    }
}
