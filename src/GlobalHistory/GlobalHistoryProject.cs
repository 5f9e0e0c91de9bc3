/*
 * Defines the persisted shape of global history: one ProjectData per project maps each project
 * item's file name to a ProjectItemData that holds that file's stored entries. Initialize gives a
 * new record an empty dictionary, and ValidateAtLoad restores a missing one after deserialization.
 * GetProjectItemGlobalHistoryData looks a file up by its first file name, the same key
 * DataAccessor uses when it adds a new ProjectItemData. Walk writes each key and the item paths
 * under it to the log.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EnvDTE;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{
    #region class ProjectItemData
    /// <summary>
    /// Global history items stored for a single project item.
    /// </summary>
    //=========================================================================================
    [DataContract]
    internal class ProjectItemData
    //=========================================================================================
    {
        [DataMember]
        public string ProjectItemFileName { get; set; }

        /// <summary>
        /// DataAccessor clears this list and refills it from the presentation list on each save, so
        /// its contents and order mirror that list's entries for this file.
        /// </summary>
        [DataMember]
        public List<GlobalHistoryDataItem> DataItems { get; set; }

        /// <summary>
        /// .Ctor()
        /// </summary>
        /// <param name="projectItemFileName"></param>
        //=========================================================================================
        public ProjectItemData(string projectItemFileName)
        //=========================================================================================
        {
            try
            {
                ProjectItemFileName = projectItemFileName;
                // A new record starts with no entries; DataAccessor adds it to the dictionary and
                // then fills it.
                DataItems = new List<GlobalHistoryDataItem>();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }
    }
    #endregion

    #region class ProjectData
    [DataContract]
    internal class ProjectData : IProjectData
    {
        [DataMember]
        public string ProjectName { get; set; }

        /// <summary>
        /// Global history data of the project, keyed by project item filename.
        /// </summary>
        //=========================================================================================
        [DataMember]
        public Dictionary<string, ProjectItemData> ProjectGlobalHistoryData { get; set; }

        /// <summary>
        /// All project item stores of this project.
        /// </summary>
        //=========================================================================================
        public IEnumerable<ProjectItemData> ProjectItemStores
        //=========================================================================================
        {
            // A live view of the dictionary's values, used by ClearStorage to empty every file's
            // list; reading it throws while ProjectGlobalHistoryData is null.
            get { return ProjectGlobalHistoryData.Values; }
        }

        /// <summary>
        /// ProjectData related.
        /// </summary>
        /// <param name="project"></param>
        //=========================================================================================
        public void Initialize(Project project)
        //=========================================================================================
        {
            try
            {
                // If reading project.Name throws, the exception is logged and the dictionary is
                // not created, leaving ProjectGlobalHistoryData null.
                ProjectName = project.Name;
                ProjectGlobalHistoryData = new Dictionary<string, ProjectItemData>();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        /// <summary>
        /// For ensuring all data members are inflated after deserialization.
        /// </summary>
        //========================================================================================
        public void ValidateAtLoad()
        //========================================================================================
        {
            try
            {
                // Data contract deserialization runs no constructors or initializers, so a stored
                // record that lacks this member comes back with a null dictionary.
                if (ProjectGlobalHistoryData == null)
                {
                    ProjectGlobalHistoryData = new Dictionary<string, ProjectItemData>();
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //========================================================================================
        public void Walk()
        //========================================================================================
        {
            if (ProjectGlobalHistoryData == null)
            {
                Xout.LogInf("Null ProjectGlobalHistoryData");
                return;
            }

            Xout.LogInf("Dumping project global history data...");
            // Logs one line per file key, then one indented line per stored item path.
            foreach (KeyValuePair<string, ProjectItemData> entry in ProjectGlobalHistoryData)
            {
                Xout.LogInf(true, "key: {0}", new object[] { entry.Key });
                foreach (GlobalHistoryDataItem item in entry.Value.DataItems)
                {
                    Xout.LogInf(true, "     item path: {0}", new object[] { item.ItemPath });
                }
            }
        }

        /// <summary>
        /// Obtains the stored global history data for the given project item, if any.
        /// </summary>
        /// <param name="projectItem"></param>
        /// <returns></returns>
        //========================================================================================
        public ProjectItemData GetProjectItemGlobalHistoryData(ProjectItem projectItem)
        //========================================================================================
        {
            try
            {
                if (projectItem == null)
                {
                    return null;
                }

                ProjectItemData projectItemData;
                // Keyed by the item's first file name. A missing key returns null, and a COM
                // failure or a null dictionary is logged and also yields null.
                if (ProjectGlobalHistoryData.TryGetValue(projectItem.get_FileNames(0), out projectItemData))
                {
                    return projectItemData;
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }

            return null;
        }
    }
    #endregion
}
