/*
 * Persisted workbench state for one project: its name and a flat list of WorkbenchDataItem.
 * Initialize prepares a new record from a project, ValidateAtLoad gives a deserialized record an
 * empty list in place of a missing one, and Walk writes each item name to the log.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EnvDTE;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap.Workbench
{
    #region class ProjectData
    [DataContract]
    public class ProjectData : IProjectData
    {
        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public List<WorkbenchDataItem> DataItems { get; set; }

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
                // If reading project.Name throws, the exception is logged and DataItems stays
                // null.
                ProjectName = project.Name;
                DataItems = new List<WorkbenchDataItem>();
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
                // Data contract deserialization runs no constructors, so a record stored without
                // items comes back with DataItems null.
                if (DataItems == null)
                {
                    DataItems = new List<WorkbenchDataItem>();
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
            // Walk logs and stops, rather than failing, when DataItems is null.
            if (DataItems == null)
            {
                Xout.LogInf("Null DataItems");
                return;
            }

            Xout.LogInf("Dumping workbench data...");
            foreach (WorkbenchDataItem item in DataItems)
            {
                Xout.LogInf(true, "Name: {0}", new object[] { item.ItemName });
            }
        }
    }
    #endregion
}
