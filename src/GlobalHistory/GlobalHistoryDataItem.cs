/*
 * Serializable copy of one global history entry. DataAccessor builds one per GlobalHistoryItem
 * when it saves a file's history, and when it loads, it builds new GlobalHistoryItem objects from
 * these stored values.
 */
using System;
using System.Runtime.Serialization;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{
    [DataContract]
    internal class GlobalHistoryDataItem
    {
        [DataMember]
        public string ItemName { get; set; }
        [DataMember]
        public string ItemPath { get; set; }
        [DataMember]
        public string ProjectFullName { get; set; }
        [DataMember]
        public string ProjectItemFileName { get; set; }
        [DataMember]
        public string ImageSource { get; set; }
        [DataMember]
        public DateTime TimeStamp { get; set; }
        [DataMember]
        public bool IsPublic { get; set; }
        [DataMember]
        public bool IsPinned { get; set; }

        /// <summary>
        /// Only values are copied. The display fields, IsSeparator and IsInfoItem are not stored,
        /// and on load the item's setters rebuild the display fields.
        /// </summary>
        public GlobalHistoryDataItem(GlobalHistoryItem item)
        {
            ItemName = item.ItemName;
            ItemPath = item.ItemPath;
            ProjectFullName = item.ProjectFullName;
            ProjectItemFileName = item.ProjectItemFileName;
            ImageSource = item.ImageSource;
            TimeStamp = item.TimeStamp;
            IsPublic = item.IsPublic;
            IsPinned = item.IsPinned;
        }
    }
}
