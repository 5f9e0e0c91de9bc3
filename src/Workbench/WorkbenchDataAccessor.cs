/*
 * Moves workbench entries between a CodeMapItem list shared with the caller and each project's
 * ProjectData in the repository. DataStoreToWorkbench appends stored entries that the list lacks
 * and stamps WorkbenchItems' LastUpdated. WorkbenchToDataStore empties the project's stored list
 * and refills it with the list's items for that project. Both return early when the repository,
 * project or project data is missing, and they log exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using EnvDTE;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap.Workbench
{
    #region DataAccessor
    internal class DataAccessor
    {
        private ProjectRepository<ProjectData> _dataStoreManager = null;
        private List<CodeMapItem> _items = null;

        /// <summary>
        /// .Ctor()
        /// </summary>
        /// <param name="dataStoreManager"></param>
        /// <param name="items"></param>
        //=========================================================================================
        public DataAccessor(ProjectRepository<ProjectData> dataStoreManager, ref List<CodeMapItem> items)
        //=========================================================================================
        {
            _dataStoreManager = dataStoreManager;
            // Keeps the same list object the caller passed, so items added here appear in the
            // caller's list; ref only passes the variable, and a later reassignment of it by the
            // caller is not seen here.
            _items = items;
        }

        /// <summary>
        /// transfers information from the datastore for the given project to the workbench presentation list
        /// </summary>
        /// <param name="project"></param>
        //=========================================================================================
        public void DataStoreToWorkbench(Project project)
        //=========================================================================================
        {
            if (_dataStoreManager == null)
            {
                return;
            }

            // given parms are valid?
            if (project == null)
            {
                return;
            }

            try
            {
                // datastore has this project?
                ProjectData projectData = _dataStoreManager.GetProjectData(project);
                if (projectData == null)
                {
                    return;
                }

                CodeMapItem item, wbItem;
                foreach (WorkbenchDataItem dataItem in projectData.DataItems)
                {
                    // An entry already in the list with the same name, path and file name is
                    // skipped, so loading twice adds nothing new; the project full name is not
                    // compared.
                    item = _items.Find(x => 
                        x.Text.Equals(dataItem.ItemName) &&
                        x.WorkbenchItemPath.Equals(dataItem.ItemPath) &&
                        x.WorkbenchProjectItemFileName.Equals(dataItem.ProjectItemFileName));

                    if (item == null)
                    {
                        // Created from the name alone, then filled from the stored record.
                        wbItem = new CodeMapItem(dataItem.ItemName, null, null, null);
                        wbItem.InitFromWorkbenchDataItem(dataItem);
                        _items.Add(wbItem);
                    }
                }

                // Stamped after every pass that gets this far, even when no item was added.
                WorkbenchItems.Instance.LastUpdated = DateTime.Now;
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        /// <summary>
        /// Transfers information from the workbench presentation list to the datastore
        /// for the given project.
        /// </summary>
        /// <param name="project"></param>
        //========================================================================================
        public void WorkbenchToDataStore(Project project)
        //========================================================================================
        {
            if (_dataStoreManager == null)
            {
                return;
            }

            // given parms are valid?
            if (project == null)
            {
                return;
            }

            try
            {
                // obtain project filename
                string projectFullName = string.Empty;
                try
                {
                    projectFullName = project.FullName;
                }
                catch
                {
                }

                // Returning here, before the store is cleared, leaves the stored items untouched
                // when the project's full name is empty or could not be read.
                if (projectFullName.Length == 0)
                {
                    return;
                }

                // obtain project data; project may not be in the collection
                ProjectData projectData = _dataStoreManager.GetProjectData(project);
                if (projectData == null)
                {
                    return;
                }

                // in this case we simply throw away all data stored for this project
                projectData.DataItems.Clear();

                // transfer codemap items to datastore
                WorkbenchDataItem dataItem;
                // The store was emptied above, so it ends up holding exactly the list items whose
                // WorkbenchProjectFullName equals this project's full name, in list order; items
                // of other projects are left out.
                foreach (CodeMapItem item in _items)
                {
                    if (item.WorkbenchProjectFullName.Equals(projectFullName))
                    {
                        dataItem = new WorkbenchDataItem(item);
                        projectData.DataItems.Add(dataItem);
                    }
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }
    }
    #endregion
}
