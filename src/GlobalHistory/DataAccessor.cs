using System;
using System.Collections.ObjectModel;
using EnvDTE;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{    
    #region DataAccessor
    /// <summary>
    /// Moves global history entries between the per-project datastore and the shared presentation
    /// list, one project item at a time.
    /// </summary>
    internal class DataAccessor
	{
        ProjectRepository<ProjectData> _dataStoreManager = null;
        private ObservableCollection<GlobalHistoryItem> _presenterItems = null;
        private OptionsManager _options = null;

        /// <summary>
        /// .Ctor()
        /// </summary>
        /// <param name="dataStoreManager"></param>
        /// <param name="presenterItems"></param>
        /// <param name="options"></param>
        //=========================================================================================
        public DataAccessor(ProjectRepository<ProjectData> dataStoreManager, 
            ref ObservableCollection<GlobalHistoryItem> presenterItems,
            OptionsManager options)
        //=========================================================================================
        {
            _dataStoreManager = dataStoreManager;
            // Holds the caller's collection instance, so items added here show up in the list the
            // caller presents. The ref argument is read only once, so if the caller later
            // reassigns its variable, this class does not see it.
            _presenterItems = presenterItems;
            _options = options;
        }

        /// <summary>
        /// transfers information from the datastore for the given project item to the global history presentation list
        /// </summary>
        /// <param name="projectItem"></param>
        //=========================================================================================
        public void DataStoreToGlobalHistory(ProjectItem projectItem)
        //=========================================================================================
        {
            if (_dataStoreManager == null)
            {
                return;
            }

            try
            {
                // given parms are valid?
                if (projectItem == null)
                {
                    return;
                }

                // obtain filename; could be 'untitled' or not associated with a project
                string projectItemFileName = projectItem.get_FileNames(0);
                // The filename is the key for the stored data, so an empty name cannot match any
                // entry and nothing is loaded.
                if (projectItemFileName.Length == 0)
                {
                    return;
                }

                // datastore has this project?
                ProjectData projectData = _dataStoreManager.GetProjectData(projectItem.ContainingProject);
                if (projectData == null)
                {
                    return;
                }

                ProjectItemData projectItemData = projectData.GetProjectItemGlobalHistoryData(projectItem);
                if (projectItemData != null)
                {
                    // transfer histories from datastore to presentation list
                    GlobalHistoryItem item;
                    // Stored entries are appended to whatever the list already holds, and they are
                    // not checked for duplicates.
                    foreach (GlobalHistoryDataItem dataItem in projectItemData.DataItems)
                    {
                        item = new GlobalHistoryItem(dataItem.ItemName,
                                                     dataItem.ItemPath,
                                                     dataItem.ProjectFullName,
                                                     dataItem.ProjectItemFileName);
                        item.ImageSource = dataItem.ImageSource;
                        item.TimeStamp = dataItem.TimeStamp;
                        item.IsPublic = dataItem.IsPublic;
                        item.IsPinned = dataItem.IsPinned;
                        _presenterItems.Add(item);
                    }
                    // The list is sorted before it is trimmed, so the configured maximum applies
                    // to the sorted order rather than to insertion order.
                    Common.SortGlobalHistory(_presenterItems);
                    Common.TrimExcessGlobalHistory(_presenterItems, 
                        (int)_options.LoadOption(OptionKind.MaxGlobalHistoryItems));
                }
            }
            catch (Exception e)
            {
                // Failures are logged and never reach the caller, so the list may keep only the
                // items added before the failure.
                Xout.LogExc(e);
            }
        }

        /// <summary>
        /// Transfers information from the global history presentation list to the datastore
        /// for the given project item.
        /// </summary>
        /// <param name="projectItem"></param>
        //========================================================================================
        public void GlobalHistoryToDataStore(ProjectItem projectItem)
        //========================================================================================
        {
            if (_dataStoreManager == null)
            {
                return;
            }

            // Unlike the load direction, there is no null check on projectItem here. A null item
            // throws NullReferenceException, which the catch below logs.
            try
            {
                // obtain filename; could be 'untitled' or not associated with a project
                string projectItemFileName = projectItem.get_FileNames(0);
                if (projectItemFileName.Length == 0)
                {
                    return;
                }

                // obtain project data; project may not be in the collection
                ProjectData projectData = _dataStoreManager.GetProjectData(projectItem.ContainingProject);
                if (projectData == null)
                {
                    return;
                }

                ProjectItemData projectItemData = projectData.GetProjectItemGlobalHistoryData(projectItem);
                // An existing entry is emptied and refilled in place, so the same ProjectItemData
                // object stays in the dictionary. Items that are no longer in the list are
                // therefore dropped from the store.
                if (projectItemData != null)
                {
                    // in this case we simply throw away all data stored for this project item
                    projectItemData.DataItems.Clear();
                }
                else
                {
                    // create new project item history data
                    projectItemData = new ProjectItemData(projectItemFileName);

                    // and add it to collection
                    projectData.ProjectGlobalHistoryData.Add(projectItemFileName, projectItemData);
                }

                // transfer gh items to pi storage
                GlobalHistoryDataItem dataItem;
                // Only entries whose ProjectItemFileName matches exactly are saved, using an
                // ordinal, case-sensitive comparison. Info items and separators exist only for
                // presentation and are never stored.
                foreach (GlobalHistoryItem item in _presenterItems)
                {
                    if (!item.IsInfoItem &&
                        !item.IsSeparator &&
                        item.ProjectItemFileName.Equals(projectItemFileName))
                    {
                        // Each stored entry is a field copy, so later changes to a presenter item
                        // reach the store only on the next save.
                        dataItem = new GlobalHistoryDataItem(item);
                        projectItemData.DataItems.Add(dataItem);
                    }
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        /// <summary>
        /// Thing is, basically we only get called when 
        /// either VS is closing or something wrong is going on. In any case, we don't want
        /// our datastore to continue hanging around. User can reset history
        /// from menu if desired....
        /// </summary>
        //=========================================================================================
        public void ClearStorage()
        //=========================================================================================
        {
            // story of the world
            foreach (ProjectData projectData in _dataStoreManager.ProjectDataStores)
            {
                // story of the project
                foreach (ProjectItemData hd in projectData.ProjectItemStores)
                {
                    // clear the project item store
                    hd.DataItems.Clear();
                }
            }
        }
	}
	#endregion
}
