using System.Runtime.Serialization;

namespace SyvoRix.VELSAZA.CodeMap.Workbench
{
    /// <summary>
    /// For storage of information related to our WorkbenchDataItem necessary when item is represented in
    /// the plug-in as a CodeMapItem.
    /// </summary>
    //=========================================================================================
    [DataContract]
    public class WorkbenchDataItem
    //=========================================================================================
    {
        /// <summary>
        /// On load, ItemName, ItemPath and ProjectItemFileName together identify an item and
        /// prevent duplicates.
        /// </summary>
        [DataMember]
        public string ItemName { get; set; }

        /// <summary>
        /// This is the full path of the item.
        /// if the workbench item is of kind Class: the leaf of the ItemPath is the classname itself.
        /// if the workbench item is of kind VariableDecl: the leaf of the ItemPath is the classname and the variable name is the Text/ItemName....
        /// </summary>
        //=========================================================================================
        [DataMember]
        public string ItemPath { get; set; }
        //=========================================================================================

        /// <summary>
        /// For indicating the project which contains this item 
        /// </summary>
        //=========================================================================================
        [DataMember]
        public string ProjectFullName { get; set; }
        //=========================================================================================

        /// <summary>
        /// For finding EnvDTE.ProjectItem instance from EnvDTE.Project instance
        /// the containing file for the workbench item.
        /// </summary>
        //=========================================================================================
        [DataMember]
        public string ProjectItemFileName { get; set; }
        //=========================================================================================

        /// <summary>
        /// Path to image for this item.
        /// </summary>
        //=========================================================================================
        [DataMember]
        public string ImageSource { get; set; }

        /// <summary>
        /// for example in the case of a method or function...
        /// "(a, b, c)."
        /// </summary>
        //=========================================================================================
        [DataMember]
        public string AdditionalTitleInfo { get; set; }

        /// <summary>
        /// Copied as is; not part of the item's identity.
        /// </summary>
        [DataMember]
        public bool IsPublic { get; set; }

        /// <summary>
        /// .Ctor()
        /// </summary>
        /// <param name="item"></param>
        //=========================================================================================
        public WorkbenchDataItem(CodeMapItem item)
        //=========================================================================================
        {
            // DataContractSerializer does not run this constructor, so it runs only when an item
            // is saved from a live CodeMapItem. Every persisted member must be filled here, or it
            // is stored as null or false.
            ItemName = item.Text;
            ItemPath = item.WorkbenchItemPath;
            ProjectFullName = item.WorkbenchProjectFullName;
            ProjectItemFileName = item.WorkbenchProjectItemFileName;
            ImageSource = item.ImageSource;
            AdditionalTitleInfo = item.AdditionalTitleInfo;
            IsPublic = item.IsPublic;
        }
    }
}
