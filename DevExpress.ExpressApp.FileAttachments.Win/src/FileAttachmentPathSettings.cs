/*
 * Keeps one shared settings object that reads and writes the default attachments folder stored in
 * an application model. UpdateModel must run before any get or set, because both find the options
 * node at a fixed path in the stored model and throw an ArgumentException when that node is
 * absent. Reading falls back to the user's Personal folder when the attribute is missing or empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.ExpressApp.FileAttachments.Win
{
    internal class FileAttachmentPathSettings
    {
        /// <summary>
        /// Path is resolved from the model's root node, with a backslash separating the parent and
        /// child node names.
        /// </summary>
        private const string AttachmentOptionPath = "Options\\Attachments";
        private const string DefaultDirectoryAttributeName = "DefaultDirectory";
        public const string LocalizationGroup = "FileAttachments";
        private static FileAttachmentPathSettings instance;
        public static FileAttachmentPathSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FileAttachmentPathSettings();
                }
                return instance;
            }
        }
        /// <summary>
        /// Replaced on each UpdateModel call, so later reads and writes use the newest model.
        /// </summary>
        private Dictionary model;
        private FileAttachmentPathSettings()
        {
        }
        public void UpdateModel(Dictionary model)
        {
            this.model = model;
        }
        private DictionaryNode GetAttachmentsOptionNode()
        {
            DictionaryNode result = model.RootNode.FindChildNodeByPath(AttachmentOptionPath) as DictionaryNode;
            if (result == null)
            {
                throw new ArgumentException(Localization.ExceptionLocalizerTemplate<Localization.SystemExceptionResourceLocalizer, Localization.ExceptionId>.GetExceptionMessage(Localization.ExceptionId.MainDemoModelDoesNotContainPath, AttachmentOptionPath));
            }
            return result;
        }
        public string GetAttachmentsFolderName()
        {
            string result = GetAttachmentsOptionNode().GetAttributeValue(DefaultDirectoryAttributeName);
            if (string.IsNullOrEmpty(result))
            {
                result = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            return result;
        }
        public void SetAttachmentsFolderName(string attachmentsFolderName)
        {
            // Writes the value as given, so storing an empty string makes later reads return the
            // Personal folder again.
            GetAttachmentsOptionNode().SetAttribute(DefaultDirectoryAttributeName, attachmentsFolderName);
        }
    }
}
