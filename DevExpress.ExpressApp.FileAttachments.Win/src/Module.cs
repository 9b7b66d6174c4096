/*
 * Registers the module under a fixed name and, during setup, creates the Options\Attachments model
 * node (and Options if absent) before the model is handed to FileAttachmentPathSettings. Existing
 * nodes are left as they are.
 */
using System;
namespace DevExpress.ExpressApp.FileAttachments.Win
{
    /// <summary>
    /// Hands the application model to FileAttachmentPathSettings, and adds Options\Attachments to
    /// the model when it is missing.
    /// </summary>
    public sealed class Module : ModuleBase
    {
        public override string Name
        {
            get { return "FileAttachmentsWindowsFormsModule"; }
        }
        public override void Setup(XafApplication application)
        {
            base.Setup(application);
            DictionaryNode root = application.Model.RootNode;
            // The path lookup covers both levels at once; when it fails, Options is looked up
            // separately so an existing Options node is reused rather than duplicated.
            if (root.FindChildNodeByPath("Options\\Attachments") == null)
            {
                DictionaryNode options = root.FindChildNode("Options");
                if (options == null)
                {
                    options = root.AddChildNode("Options");
                }
                options.AddChildNode("Attachments");
            }
            // Runs after the node creation above, so the settings always receive a model that
            // contains Options\Attachments.
            FileAttachmentPathSettings.Instance.UpdateModel(application.Model);
        }
    }
}
