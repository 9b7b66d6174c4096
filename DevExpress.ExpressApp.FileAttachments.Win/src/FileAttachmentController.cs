/*
 * Windows Forms controller for FileAttachmentBase objects whose two actions each show a file
 * dialog and pass the chosen path to LoadFile or SaveFile, which copy bytes between disk and the
 * attachment's FileData. Both dialogs read their starting folder from
 * FileAttachmentPathSettings.Instance. Each writes the chosen file's directory back only when the
 * user confirms with OK. LoadFile and SaveFile are public and can be called without a dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.BaseImpl;

namespace DevExpress.ExpressApp.FileAttachments.Win
{
    /// <summary>
    /// On file attachments: "Attach File" reads a file from disk into the object's File, and
    /// "Save File" writes the File back to disk. The dialogs start in the attachments folder, and
    /// the folder chosen is kept.
    /// </summary>
    public class FileAttachmentController : ViewController
    {
        /// <summary>
        /// Owns both actions; passing the same container to RegisterActions makes them the
        /// controller's registered actions.
        /// </summary>
        private System.ComponentModel.IContainer components = new System.ComponentModel.Container();
        private SimpleAction attachAction;
        private SimpleAction saveAction;

        public FileAttachmentController()
        {
            // Limits activation to views whose objects are FileAttachmentBase, so the casts in
            // both Execute handlers hold.
            TargetObjectType = typeof(FileAttachmentBase);
            attachAction = new SimpleAction(components);
            attachAction.Id = "AttachFile";
            attachAction.Caption = "Attach File";
            attachAction.Execute += new SimpleActionExecuteEventHandler(attachAction_Execute);
            saveAction = new SimpleAction(components);
            saveAction.Id = "SaveFile";
            saveAction.Caption = "Save File";
            saveAction.Execute += new SimpleActionExecuteEventHandler(saveAction_Execute);
            RegisterActions(components);
        }

        /// <summary>
        /// Creates a FileData in the attachment's own Session when none exists, then overwrites its
        /// name and content, so attaching twice replaces the first file.
        /// </summary>
        public void LoadFile(FileAttachmentBase attachment, string path)
        {
            FileData file = attachment.File;
            if (file == null)
            {
                file = new FileData(attachment.Session);
                attachment.File = file;
            }
            // Only the bare name is stored, for example "report.pdf" from "C:\\docs\\report.pdf";
            // the folder is not kept with the data.
            file.FileName = Path.GetFileName(path);
            file.Content = System.IO.File.ReadAllBytes(path);
        }

        /// <summary>
        /// Requires attachment.File to be non-null; the bytes are written exactly as stored,
        /// replacing any existing file at path.
        /// </summary>
        public void SaveFile(FileAttachmentBase attachment, string path)
        {
            System.IO.File.WriteAllBytes(path, attachment.File.Content);
        }

        /// <summary>
        /// Acts only on the first selected object; the folder setting changes only after an OK
        /// result.
        /// </summary>
        private void attachAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = FileAttachmentPathSettings.Instance.GetAttachmentsFolderName();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    FileAttachmentPathSettings.Instance.SetAttachmentsFolderName(Path.GetDirectoryName(dialog.FileName));
                    LoadFile((FileAttachmentBase)e.SelectedObjects[0], dialog.FileName);
                }
            }
        }

        private void saveAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Only the first selected object is saved.
            FileAttachmentBase attachment = (FileAttachmentBase)e.SelectedObjects[0];
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.InitialDirectory = FileAttachmentPathSettings.Instance.GetAttachmentsFolderName();
                // Suggests the stored file name, or an empty name when the attachment has no file
                // yet.
                dialog.FileName = attachment.File == null ? string.Empty : attachment.File.FileName;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    FileAttachmentPathSettings.Instance.SetAttachmentsFolderName(Path.GetDirectoryName(dialog.FileName));
                    SaveFile(attachment, dialog.FileName);
                }
            }
        }
    }
}
