/*
 * Represents one global history entry as a bindable object: most setters raise PropertyChanged
 * through Notifier, and setting ItemPath or ProjectItemFileName also fills the matching display
 * property. CompareTo ranks entries so that, in ascending order, unpinned entries come first, then
 * the separator, then pinned ones, with each group ordered by timestamp. GetCodeElement maps an
 * entry back to live code. It finds the project by full name, searches that project's item tree
 * for the stored file name, opens the file in code view if it is closed, and walks its code model
 * for the element whose full name is ItemPath, a dot and ItemName.
 */
using System;
using System.IO;
using EnvDTE;
using EnvDTE80;
using SyvoRix.VELSAZA.Common;


namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{
    #region GlobalHistoryItem
    internal class GlobalHistoryItem : Notifier, IComparable<GlobalHistoryItem>
    {
        #region class fields
        string _itemName = null;
        string _itemPath = null;
        string _displayItemPath = null;
        /// <summary>
        /// Default icon path, kept until ImageSource is assigned; the constructor leaves it
        /// unchanged, and DataAccessor overwrites it with the stored value when loading.
        /// </summary>
        string _imageSource = @"img\method.ico";
        bool _isPublic = false;
        bool _isPinned = false;
        /// <summary>
        /// Separator and info rows are layout rows, not visited members: DataAccessor leaves both
        /// kinds out when saving, and GlobalHistoryDataItem has no fields for these flags.
        /// </summary>
        bool _isSeparator = false;
        bool _isInfoItem = false;
        string _projectItemFileName = null;
        string _displayProjectItemFileName = null;
        #endregion

        #region notified properties
        public string ItemName
        { 
            get { return _itemName; }
            set { _itemName = value; OnPropertyChanged("ItemName"); }
        }

        public string ItemPath
        {
            get { return _itemPath; }
            // Every ItemPath assignment also overwrites DisplayItemPath with the same text, so a
            // different display text must be set after ItemPath or it is replaced.
            set
            { 
                _itemPath = value;
                DisplayItemPath = value;
                OnPropertyChanged("ItemPath");
            }
        }

        public string DisplayItemPath
        {
            get { return _displayItemPath; }
            set { _displayItemPath = value; OnPropertyChanged("DisplayItemPath"); }
        }

        public string ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; OnPropertyChanged("ImageSource"); }
        }

        public bool IsPublic
        {
            get { return _isPublic; }
            set { _isPublic = value; OnPropertyChanged("IsPublic"); }
        }

        public bool IsPinned
        {
            get { return _isPinned; }
            set { _isPinned = value; OnPropertyChanged("IsPinned"); }
        }

        public bool IsSeparator
        {
            get { return _isSeparator; }
            set { _isSeparator = value; OnPropertyChanged("IsSeparator"); }
        }

        /// <summary>
        /// False means this is a plain item. When set to true and IsSeparator is false
        /// this is the "no history items available" item.
        /// </summary>
        //=========================================================================================
        public bool IsInfoItem
        //=========================================================================================
        {
            get { return _isInfoItem; }
            set { _isInfoItem = value; OnPropertyChanged("IsInfoItem"); }
        }
        #endregion

        #region state properties
        /// <summary>
        /// TimeStamp and ProjectFullName raise no PropertyChanged, so views bound to them are not
        /// told of changes; CompareTo reads TimeStamp and GetCodeElement reads ProjectFullName.
        /// </summary>
        public DateTime TimeStamp { get; set; }
        public string ProjectFullName { get; set; }
        /// <summary>
        /// For finding EnvDTE.ProjectItem instance from EnvDTE.Project instance,
        /// also used to evaluate if a codemap item belongs to the currently active code document
        /// </summary>
        //=========================================================================================
        public string ProjectItemFileName
        //=========================================================================================
        {
            get { return _projectItemFileName; }
            set 
            { 
                _projectItemFileName = value;
                // Only the last path segment is shown, e.g. src\App\Parser.cs gives Parser.cs, and
                // a null value gives null. The change event comes from the
                // DisplayProjectItemFileName setter, not from this one.
                DisplayProjectItemFileName = Path.GetFileName(value);
            }
        }
        
        /// <summary>
        /// simply the filename
        /// </summary>
        //=========================================================================================
        public string DisplayProjectItemFileName
        //=========================================================================================
        {
            get { return _displayProjectItemFileName; }
            set { _displayProjectItemFileName = value; OnPropertyChanged("DisplayProjectItemFileName"); }
        }
        #endregion

        /// <summary>
        /// .Ctor()
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="itemPath"></param>
        /// <param name="projectFullName"></param>
        /// <param name="projectItemFileName"></param>
        //=========================================================================================
        public GlobalHistoryItem
        //=========================================================================================
                    (
                    string itemName,
                    string itemPath,
                    string projectFullName,
                    string projectItemFileName)
        //=========================================================================================
        {
            ItemName = itemName;
            ItemPath = itemPath;
            ProjectFullName = projectFullName;
            ProjectItemFileName = projectItemFileName;
            // Each new entry is stamped with the current local time; DataAccessor replaces it with
            // the stored TimeStamp right after construction, so reloaded entries keep their
            // original order.
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Implement IComparable of GlobalHistoryItem
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        //=========================================================================================
        public int CompareTo(GlobalHistoryItem other)
        //=========================================================================================
        {
            // separator comes before unpinned, but after pinned....
            if (IsSeparator) 
            { 
                // This is the separator: against an unpinned entry it returns 1 and against a
                // pinned one -1, placing it after unpinned and before pinned entries in an
                // ascending sort.
                if (!other.IsPinned)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            // Mirror of the case above with the separator as other: an unpinned entry sorts before
            // it (-1), a pinned one after it (1).
            if (other.IsSeparator)
            {
                if (!IsPinned)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }

            // unpinned items come after pinned
            if(IsPinned) 
            { 
                // Pinned against unpinned returns 1 and the reverse returns -1, so pinned entries
                // rank above unpinned ones; two entries with the same pin state fall through to
                // the timestamp test.
                if(other.IsPinned == false)
                {
                    return 1;
                }
            }
            else
            {
                if (other.IsPinned)
                {
                    return -1;
                }
            }

            // default is timestamp comparison
            int ret;
            // Older entries rank lower: 10:00 against 10:05 gives -1, 10:05 against 10:00 gives 1,
            // and equal stamps give 0.
            if (TimeStamp < other.TimeStamp)
            {
                ret = -1;
            }
            else
            {
                if (TimeStamp == other.TimeStamp)
                {
                    ret = 0;
                }
                else
                {
                    ret = 1;
                }
            }

            return ret;
        }

        /// <summary>
        /// Obtains the CodeElement instance corresponding to this instance, if possible,
        /// null otherwise; caller must then prepare alternative output as desired.
        /// </summary>
        /// <param name="dte2"></param>
        /// <returns></returns>
        //===========================================================================================
        public CodeElement GetCodeElement(DTE2 dte2)
        //===========================================================================================
        {
            // look for the member's project
            Project project = null;

            // A project whose FullName throws is skipped rather than ending the search; the first
            // project whose FullName equals the stored ProjectFullName exactly is used.
            foreach (Project p in Support.GetLegalProjects(dte2))
            {
                try
                {
                    if (p.FullName == ProjectFullName)
                    {
                        project = p;
                        break;
                    }
                }
                catch
                {
                    // noop
                }
            }

            // Null is returned and logged when no project's FullName matched, and the caller must
            // then handle the missing element.
            if (project == null)
            {
                Xout.LogInf("GetCodeElement, project is null, exiting");
                return null;
            }

            // look for the proper ProjectItem in the member's project
            ProjectItem projectItem = _FindProjectItem(project.ProjectItems);
            if (projectItem == null)
            {
                Xout.LogInf("GetCodeElement, projectItem is null, exiting");
                return null;
            }

            // open the proper filecodemodel
            if (!projectItem.get_IsOpen(Constants.vsext_vk_Code))
            {
                // A closed file is opened in code view before _FindCodeElement reads its
                // FileCodeModel.
                projectItem.Open(Constants.vsext_vk_Code);
            }

            // get codeelement
            return _FindCodeElement(projectItem);
        }

        /// <summary>
        /// look for the project item corresponding to this instance
        /// </summary>
        /// <param name="coll"></param>
        /// <returns></returns>
        //=========================================================================================
        private ProjectItem _FindProjectItem(ProjectItems coll)
        //=========================================================================================
        {
            string ffn;
            ProjectItems coll2;
            ProjectItem projectItem;

            // Depth-first search. Each item's first file name is compared with ProjectItemFileName
            // by exact, case-sensitive string equality before its child items are searched, so the
            // first match in tree order is returned.
            foreach (ProjectItem pi in coll)
            {
                ffn = string.Empty;
                try
                {
                    ffn = pi.get_FileNames(0);
                }
                catch
                {
                    // io
                }

                if (ffn == ProjectItemFileName)
                {
                    return pi;
                }

                // Child items are searched only when the collection exists and is non-empty, and a
                // match found there ends the whole search.
                coll2 = pi.ProjectItems;
                if (coll2 != null && coll2.Count > 0)
                {
                    projectItem = _FindProjectItem(coll2);
                    if (projectItem != null)
                    {
                        return projectItem;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// look for the CodeElement for this instance
        /// </summary>
        /// <param name="projectItem"></param>
        /// <returns></returns>
        //=========================================================================================
        private CodeElement _FindCodeElement(ProjectItem projectItem)
        //=========================================================================================
        {
            // The target full name is ItemPath joined to ItemName with a dot, e.g. ItemPath
            // MyApp.Core.Parser and ItemName Parse give MyApp.Core.Parser.Parse.
            return _FindCodeElement_Walker(string.Format("{0}.{1}", ItemPath, ItemName), 
                projectItem.FileCodeModel.CodeElements);
        }

        //=========================================================================================
        private CodeElement _FindCodeElement_Walker(string path, CodeElements coll)
        //=========================================================================================
        {
            string fn;

            // Elements whose FullName throws are skipped. An exact full-name match returns at
            // once, so of several elements sharing a full name, such as overloads, the first in
            // model order is returned.
            foreach (CodeElement element in coll)
            {
                fn = string.Empty;
                try
                {
                    fn = element.FullName;
                }
                catch
                {
                    // odd, but whatever...
                }

                if (fn != string.Empty)
                {
                    // base case, simply return match
                    if (path == fn)
                    {
                        return element;
                    }
                
                    // if the path starts with fn which is to say, if the path fits within the sub-tree
                    // rooted at this element, walk the children
                    if (path.StartsWith(fn + "."))
                    {
                        // Descends only when path continues past fn with a dot. With path
                        // MyApp.Core.Parser.Parse, fn MyApp.Core enters its children, while fn
                        // MyApp.Co does not, because the dot is required. A null result from a
                        // subtree lets the loop try the next sibling.
                        CodeElement found = _FindCodeElement_Walker(path, element.Children);
                        if (found != null)
                        {
                            return found;
                        }
                    }

                    // otherwise, try next element
                }
            }

            return null;
        }
    }
    #endregion
}
