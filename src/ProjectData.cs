/*
 * Holds one project's persisted code map state as four dictionaries for history, favorites,
 * expanded state and in-code highlight colors. Each dictionary is keyed by a source file's first
 * file name and holds that file's list of stored items. The class is serialized as a data
 * contract. Initialize prepares a fresh instance and ValidateAtLoad repairs a deserialized one, so
 * that the getters can index the dictionaries. The getters return null for any missing or failing
 * lookup, and DataAccessor then adds an empty entry for the file.
 */
using SyvoRix.VELSAZA.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyvoRix.VELSAZA.CodeMap
{
    [DataContract]
    public class ProjectData : IProjectData
    {
        [DataMember]
        public String ProjectName { get; set; }

        /// <summary>
        /// Keys are compared with the dictionary's default ordinal, case-sensitive comparer, so the
        /// same file spelled with different casing gets separate entries.
        /// </summary>
        [DataMember]
        public Dictionary<String, ProjectItemData<HistoryDataItem>> ProjectHistoryData { get; set; }

        [DataMember]
        public Dictionary<String, ProjectItemData<ExpandedStateDataItem>> ProjectExpandedStateData { get; set; }

        [DataMember]
        public Dictionary<String, ProjectItemData<FavoriteDataItem>> ProjectFavoriteData { get; set; }

        [DataMember]
        public Dictionary<String, ProjectItemData<InCodeHighlightDataItem>> ProjectInCodeHighlightData { get; set; }

        /// <summary>
        /// This also works as a reset, because any existing dictionaries are replaced by empty ones
        /// and their stored items are discarded. An exception, for example from reading
        /// project.Name, is logged and can leave the dictionaries null; ValidateAtLoad covers that
        /// case.
        /// </summary>
        public void Initialize(EnvDTE.Project project)
        {
            try
            {
                this.ProjectName = project.Name;
                this.ProjectHistoryData = new Dictionary<String, ProjectItemData<HistoryDataItem>>();
                this.ProjectFavoriteData = new Dictionary<String, ProjectItemData<FavoriteDataItem>>();
                this.ProjectExpandedStateData = new Dictionary<String, ProjectItemData<ExpandedStateDataItem>>();
                this.ProjectInCodeHighlightData = new Dictionary<String, ProjectItemData<InCodeHighlightDataItem>>();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        /// <summary>
        /// DataContractSerializer runs no constructors or field initializers, so any dictionary
        /// absent from the stored data comes back null. Each null dictionary is replaced with an
        /// empty one, which means this must run after deserialization and before any getter.
        /// </summary>
        public void ValidateAtLoad()
        {
            try
            {
                // for compatibility

                if (this.ProjectHistoryData == null)
                {
                    this.ProjectHistoryData = new Dictionary<String, ProjectItemData<HistoryDataItem>>();
                }
                if (this.ProjectFavoriteData == null)
                {
                    this.ProjectFavoriteData = new Dictionary<String, ProjectItemData<FavoriteDataItem>>();
                }
                if (this.ProjectExpandedStateData == null)
                {
                    this.ProjectExpandedStateData = new Dictionary<String, ProjectItemData<ExpandedStateDataItem>>();
                }
                if (this.ProjectInCodeHighlightData == null)
                {
                    this.ProjectInCodeHighlightData = new Dictionary<String, ProjectItemData<InCodeHighlightDataItem>>();
                }
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Logs each dictionary as one key line followed by one indented line per stored path. A
        /// null dictionary is reported rather than skipped, and any exception ends the dump with a
        /// log entry.
        /// </summary>
        public void Walk()
        {
            try
            {
                if (this.ProjectHistoryData == null)
                {
                    Xout.LogInf("Null ProjectHistoryData");
                }
                else
                {
                    Xout.LogInf("Dumping project history data...");
                    // Only CodeMapItemPath is logged for each item, not its level, position, flag
                    // or color.
                    foreach (KeyValuePair<String, ProjectItemData<HistoryDataItem>> kvp in this.ProjectHistoryData)
                    {
                        Xout.LogInf(true, "key: {0}", kvp.Key);
                        foreach (HistoryDataItem item in kvp.Value.DataItems)
                        {
                            Xout.LogInf(true, "     item path: {0}", item.CodeMapItemPath);
                        }
                    }
                }
                if (this.ProjectFavoriteData == null)
                {
                    Xout.LogInf("Null ProjectFavoriteData");
                }
                else
                {
                    Xout.LogInf("Dumping project favorites data...");
                    foreach (KeyValuePair<String, ProjectItemData<FavoriteDataItem>> kvp in this.ProjectFavoriteData)
                    {
                        Xout.LogInf(true, "key: {0}", kvp.Key);
                        foreach (FavoriteDataItem item in kvp.Value.DataItems)
                        {
                            Xout.LogInf(true, "     item path: {0}", item.CodeMapItemPath);
                        }
                    }
                }
                if (this.ProjectExpandedStateData == null)
                {
                    Xout.LogInf("Null ProjectExpandedStateData");
                }
                else
                {
                    Xout.LogInf("Dumping project expanded state data...");
                    foreach (KeyValuePair<String, ProjectItemData<ExpandedStateDataItem>> kvp in this.ProjectExpandedStateData)
                    {
                        Xout.LogInf(true, "key: {0}", kvp.Key);
                        foreach (ExpandedStateDataItem item in kvp.Value.DataItems)
                        {
                            Xout.LogInf(true, "     item path: {0}", item.CodeMapItemPath);
                        }
                    }
                }
                if (this.ProjectInCodeHighlightData == null)
                {
                    Xout.LogInf("Null ProjectInCodeHighlightData");
                }
                else
                {
                    Xout.LogInf("Dumping project in code highlighting data...");
                    foreach (KeyValuePair<String, ProjectItemData<InCodeHighlightDataItem>> kvp in this.ProjectInCodeHighlightData)
                    {
                        Xout.LogInf(true, "key: {0}", kvp.Key);
                        foreach (InCodeHighlightDataItem item in kvp.Value.DataItems)
                        {
                            Xout.LogInf(true, "     item path: {0}", item.CodeMapItemPath);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Looks up the file's history list by its first file name. A null project item, a missing
        /// key, a null dictionary, or a null file name that makes TryGetValue throw all give null.
        /// Only the last two cases are logged.
        /// </summary>
        public ProjectItemData<HistoryDataItem> GetProjectItemHistoryData(EnvDTE.ProjectItem projectItem)
        {
            try
            {
                if (projectItem == null)
                {
                    return null;
                }
                ProjectItemData<HistoryDataItem> output;
                // This key matches the one DataStoreToCodeMap uses when it creates the entry,
                // since both read file name index 0.
                if (this.ProjectHistoryData.TryGetValue(projectItem.get_FileNames(0), out output))
                {
                    return output;
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup and null rules as the history getter, applied to the expanded-state
        /// dictionary.
        /// </summary>
        public ProjectItemData<ExpandedStateDataItem> GetProjectItemExpandedStateData(EnvDTE.ProjectItem projectItem)
        {
            try
            {
                if (projectItem == null)
                {
                    return null;
                }
                ProjectItemData<ExpandedStateDataItem> output;
                if (this.ProjectExpandedStateData.TryGetValue(projectItem.get_FileNames(0), out output))
                {
                    return output;
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup for favorites. DataStoreToCodeMap reads this first and adds an
        /// empty entry when it returns null.
        /// </summary>
        public ProjectItemData<FavoriteDataItem> GetProjectItemFavoriteData(EnvDTE.ProjectItem projectItem)
        {
            try
            {
                if (projectItem == null)
                {
                    return null;
                }
                ProjectItemData<FavoriteDataItem> output;
                if (this.ProjectFavoriteData.TryGetValue(projectItem.get_FileNames(0), out output))
                {
                    return output;
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup for highlight colors. A null result makes CodeMapToDataStore skip
        /// saving colors for the file.
        /// </summary>
        public ProjectItemData<InCodeHighlightDataItem> GetProjectItemInCodeHighlightData(EnvDTE.ProjectItem projectItem)
        {
            try
            {
                if (projectItem == null)
                {
                    return null;
                }
                ProjectItemData<InCodeHighlightDataItem> output;
                if (this.ProjectInCodeHighlightData.TryGetValue(projectItem.get_FileNames(0), out output))
                {
                    return output;
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            return null;
        }
    }
}
