/*
 * Moves per-file code map state between the persisted project store and a live tree view.
 * DataStoreToCodeMap resolves stored paths against the tree to restore favorites, history,
 * collapsed nodes and in-code highlight colors. It paints the editor and scroll map as the options
 * loaded in the constructor allow. CodeMapToDataStore clears the stored lists and rebuilds them by
 * walking the tree, and GetHistoryQueue builds a capped queue of history nodes. All three find
 * tree nodes through _GetCodeMapItemFromPath, which follows '#'-separated names level by level.
 * Saving depends on the per-file entries that DataStoreToCodeMap creates when they are missing.
 */
using SyvoRix.VELSAZA.Common;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections;

namespace SyvoRix.VELSAZA.CodeMap
{
    internal class DataAccessor
    {
        /// <summary>
        /// Raised once for each node whose highlight color DataStoreToCodeMap restores, together
        /// with the tree that holds the node.
        /// </summary>
        public event EventHandler<NewInCodeHighlightItemEventArgs> NewInCodeHighlightItem;
        protected void OnNewInCodeHighlightItem(TreeView treeView, CodeMapItem item)
        {
            // Copying the delegate to a local first means that a handler removed between the null
            // check and the call cannot cause a null reference.
            var handler = this.NewInCodeHighlightItem;
            if (handler != null)
            {
                handler(this, new NewInCodeHighlightItemEventArgs(treeView, item));
            }
        }

        public class NewInCodeHighlightItemEventArgs : EventArgs
        {
            public TreeView TreeView { get; set; }
            public CodeMapItem Item { get; set; }
            public NewInCodeHighlightItemEventArgs(TreeView treeView, CodeMapItem item)
            {
                this.TreeView = treeView;
                this.Item = item;
            }
        }
        ProjectRepository<ProjectData> _dataStoreManager;
        /// <summary>
        /// Read once in the constructor. It stays 0 when no options manager is given, which makes
        /// GetHistoryQueue remove every stored history item on its first check.
        /// </summary>
        int _maxHistory;
        OptionsManager _optionsManager;

        /// <summary>
        /// These display flags are also fixed at construction, so later option changes are not seen
        /// by this instance; all four stay false without an options manager.
        /// </summary>
        bool _highlightInCodeFavorites;
        bool _addToScrollMapFavorites;
        bool _highlightInCodeHistory;
        bool _addToScrollMapHistory;

        public DataAccessor(ProjectRepository<ProjectData> dataStoreManager, OptionsManager optionsManager)
        {
            _dataStoreManager = dataStoreManager;
            _optionsManager = optionsManager;

            if (optionsManager != null)
            {
                _maxHistory = (int)optionsManager.LoadOption(OptionKind.MaxLocalHistoryItems);
                _highlightInCodeFavorites = (bool)_optionsManager.LoadOption(OptionKind.HighlightFavoritesInCode);
                _addToScrollMapFavorites = (bool)_optionsManager.LoadOption(OptionKind.AddToScrollMapFavorites);
                _highlightInCodeHistory = (bool)_optionsManager.LoadOption(OptionKind.HighlightHistoryInCode);
                _addToScrollMapHistory = (bool)_optionsManager.LoadOption(OptionKind.AddToScrollMapHistory);
            }
        }

        /// <summary>
        /// Forwards to the repository's own walk when a repository was given, and does nothing
        /// otherwise.
        /// </summary>
        public void WalkAll()
        {
            if (_dataStoreManager != null)
            {
                _dataStoreManager.WalkAll();
            }
        }

        /// <summary>
        /// Returns null without a repository and an empty queue when the project has no data. Nodes
        /// are enqueued in the order of the stored list.
        /// </summary>
        public Queue<CodeMapItem> GetHistoryQueue(EnvDTE.ProjectItem projectItem, TreeView tvw)
        {
            if (_dataStoreManager == null)
            {
                return null;
            }
            Queue<CodeMapItem> queue = null;
            try
            {
                queue = new Queue<CodeMapItem>();
                ProjectData pdata = _dataStoreManager.GetProjectData(projectItem.ContainingProject);
                if (pdata == null)
                {
                    return queue;
                }
                ProjectItemData<HistoryDataItem> historyData = pdata.GetProjectItemHistoryData(projectItem);
                if (historyData != null)
                {
                    // Iterates a copy because items past the cap are removed from
                    // historyData.DataItems inside the loop, and changing a List while enumerating
                    // it throws.
                    List<HistoryDataItem> localList = new List<HistoryDataItem>(historyData.DataItems);
                    CodeMapItem cmapItem;
                    foreach (var dataItem in localList)
                    {
                        // Only resolved items count toward the cap. A path that no longer matches
                        // a node is skipped but kept in storage while the cap is not yet reached.
                        // Example: with a cap of 3 and five stored items that all resolve, the
                        // queue gets three nodes and the last two items are deleted from the
                        // stored list.
                        if (queue.Count == _maxHistory)
                        {
                            // remove all the rest
                            historyData.DataItems.Remove(dataItem);
                        }
                        else
                        {
                            cmapItem = this._GetCodeMapItemFromPath(dataItem.CodeMapItemPath, tvw.Items);
                            if (cmapItem != null)
                            {
                                queue.Enqueue(cmapItem);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and the queue built so far is returned.
                Xout.LogExc(exc);
            }
            return queue;
        }

        /// <summary>
        /// Favorites are applied before history because the history pass checks IsFavorite. A
        /// favorite therefore keeps its yellow highlight and is not also painted olive or added to
        /// the scroll map as a history item.
        /// </summary>
        public void DataStoreToCodeMap(EnvDTE.ProjectItem projectItem, TreeView tvw, IWpfTextView textView, HistoryManager historyManager)
        {
            try
            {
                if (_dataStoreManager == null)
                {
                    return;
                }

                CMScrollMap scrollMap = null;
                // The scroll map is optional. When the view has no such property, scrollMap stays
                // null and every scroll-map step below is skipped.
                textView.Properties.TryGetProperty("CodeMapScrollMap72", out scrollMap);

                if (projectItem == null)
                {
                    return;
                }
                // The first file name is the key into all four per-file dictionaries in
                // ProjectData.
                String dataKey = projectItem.get_FileNames(0);
                if (dataKey.Length == 0)
                {
                    return;
                }

                ProjectData pdata = _dataStoreManager.GetProjectData(projectItem.ContainingProject);
                if (pdata == null)
                {
                    return;
                }
                ProjectItemData<FavoriteDataItem> favData = pdata.GetProjectItemFavoriteData(projectItem);
                if (favData != null)
                {
                    foreach (var dataItem in favData.DataItems)
                    {
                        CodeMapItem cmapItem = _GetCodeMapItemFromPath(dataItem.CodeMapItemPath, tvw.Items);
                        if (cmapItem != null)
                        {
                            cmapItem.IsFavorite = true;
                            if (_highlightInCodeFavorites)
                            {
                                CodeElementOperations.HighlightInCode(cmapItem, textView, HighlightColor.Yellow);
                            }
                            if (_addToScrollMapFavorites && scrollMap != null)
                            {
                                scrollMap.Add(cmapItem.CodeElement as EnvDTE80.CodeElement2, CMScrollMapItemKind.FavoriteItem, cmapItem.DisplayText, 0, false);
                            }
                        }
                    }
                    // The scroll map is redrawn once after the whole batch rather than once per
                    // item.
                    if (_addToScrollMapFavorites && scrollMap != null)
                    {
                        scrollMap.Redraw();
                    }
                }
                else
                {
                    // Creating an empty entry here is what later lets CodeMapToDataStore save
                    // favorites for this file. The helper it calls only writes into entries that
                    // already exist.
                    pdata.ProjectFavoriteData.Add(dataKey, new ProjectItemData<FavoriteDataItem>(dataKey));
                }
                historyManager.ClearQueueOnly();
                ProjectItemData<HistoryDataItem> historyData = pdata.GetProjectItemHistoryData(projectItem);
                if (historyData != null)
                {
                    foreach (var dataItem in historyData.DataItems)
                    {
                        CodeMapItem cmapItem = _GetCodeMapItemFromPath(dataItem.CodeMapItemPath, tvw.Items);
                        if (cmapItem != null)
                        {
                            cmapItem.HistoryLevel = dataItem.HistoryLevel;
                            cmapItem.LastVisitedLine = dataItem.Line;
                            cmapItem.LastVisitedChar = dataItem.Char;
                            historyManager.AddFromStorage(cmapItem);
                            if (!cmapItem.IsFavorite)
                            {
                                if (_highlightInCodeHistory)
                                {
                                    // Only levels 1 through 5 get an olive highlight, and any
                                    // other level is left unpainted in code. The scroll map below
                                    // still receives the item with its level.
                                    switch (cmapItem.HistoryLevel)
                                    {
                                        case 1:
                                        case 2:
                                        case 3:
                                        case 4:
                                        case 5:
                                            CodeElementOperations.HighlightInCode(cmapItem, textView, HighlightColor.Olive);
                                            break;
                                    }
                                }
                                if (_addToScrollMapHistory && scrollMap != null)
                                {
                                    scrollMap.Add(cmapItem.CodeElement as EnvDTE80.CodeElement2, CMScrollMapItemKind.HistoryItem, cmapItem.DisplayText, cmapItem.HistoryLevel, false);
                                }
                            }
                        }
                    }
                    if (_addToScrollMapHistory && scrollMap != null)
                    {
                        scrollMap.Redraw();
                    }
                }
                else
                {
                    pdata.ProjectHistoryData.Add(dataKey, new ProjectItemData<HistoryDataItem>(dataKey));
                }

                // The stored entries are only the nodes that were collapsed when the state was
                // saved. Nodes without an entry keep whatever expansion state the tree was built
                // with.
                ProjectItemData<ExpandedStateDataItem> expandedStateData = pdata.GetProjectItemExpandedStateData(projectItem);

                if (expandedStateData != null)
                {
                    foreach (var dataItem in expandedStateData.DataItems)
                    {
                        CodeMapItem cmapItem = _GetCodeMapItemFromPath(dataItem.CodeMapItemPath, tvw.Items);
                        if (cmapItem != null)
                        {
                            cmapItem.IsExpanded = dataItem.IsExpanded;
                        }
                    }
                }
                else
                {
                    pdata.ProjectExpandedStateData.Add(dataKey, new ProjectItemData<ExpandedStateDataItem>(dataKey));
                }

                ProjectItemData<InCodeHighlightDataItem> inCodeHighlightData = pdata.GetProjectItemInCodeHighlightData(projectItem);

                if (inCodeHighlightData != null)
                {
                    foreach (var dataItem in inCodeHighlightData.DataItems)
                    {
                        CodeMapItem cmapItem = _GetCodeMapItemFromPath(dataItem.CodeMapItemPath, tvw.Items);
                        if (cmapItem != null)
                        {
                            cmapItem.InCodeHighlightColor = dataItem.Color;
                            // The color is only assigned to the node here, not painted in code;
                            // listeners receive each restored node through the event.
                            OnNewInCodeHighlightItem(tvw, cmapItem);
                        }
                    }
                }
                else
                {
                    pdata.ProjectInCodeHighlightData.Add(dataKey, new ProjectItemData<InCodeHighlightDataItem>(dataKey));
                }

            }
            catch (Exception exc)
            {
                // Any failure stops the restore at that point and is only logged. Categories
                // already applied stay applied.
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Overwrites the stored state for this file with what the tree shows now. A category whose
        /// entry is missing stays unsaved, because the helper skips null containers. The entries
        /// exist once DataStoreToCodeMap has run for the file.
        /// </summary>
        public void CodeMapToDataStore(EnvDTE.ProjectItem projectItem, TreeView tvw)
        {
            if (_dataStoreManager == null)
            {
                return;
            }
            try
            {
                ProjectData pdata = _dataStoreManager.GetProjectData(projectItem.ContainingProject);
                if (pdata == null)
                {
                    return;
                }

                ProjectItemData<HistoryDataItem> historyData = pdata.GetProjectItemHistoryData(projectItem);
                ProjectItemData<ExpandedStateDataItem> expandedStateData = pdata.GetProjectItemExpandedStateData(projectItem);
                ProjectItemData<FavoriteDataItem> favData = pdata.GetProjectItemFavoriteData(projectItem);
                ProjectItemData<InCodeHighlightDataItem> inCodeHighlightData = pdata.GetProjectItemInCodeHighlightData(projectItem);

                // Clearing before the walk makes the save a full replacement, so nodes that lost a
                // favorite or highlight disappear from storage.
                if (historyData != null)
                {
                    historyData.DataItems.Clear();
                }
                if (expandedStateData != null)
                {
                    expandedStateData.DataItems.Clear();
                }
                if (favData != null)
                {
                    favData.DataItems.Clear();
                }
                if (inCodeHighlightData != null)
                {
                    inCodeHighlightData.DataItems.Clear();
                }

                this._CodeMapToDataStore_Helper(historyData, expandedStateData, favData, inCodeHighlightData, tvw.Items);

            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Walks the tree depth first, parent before children, and checks each node against all
        /// four categories in one pass. Stored history therefore follows tree order, and
        /// GetHistoryQueue later enqueues it in that same order.
        /// </summary>
        void _CodeMapToDataStore_Helper(ProjectItemData<HistoryDataItem> piHistoryData, ProjectItemData<ExpandedStateDataItem> piExpandedStateData, ProjectItemData<FavoriteDataItem> piFavoriteData, ProjectItemData<InCodeHighlightDataItem> piInCodeHighlightData, IEnumerable items)
        {
            ExpandedStateDataItem expStateDataItem;
            HistoryDataItem hdataItem;
            FavoriteDataItem favDataItem;
            InCodeHighlightDataItem inCodeHighlightDataItem;

            foreach (CodeMapItem item in items)
            {
                if (piExpandedStateData != null)
                {
                    // Only container nodes are recorded, and only while they are collapsed. On
                    // restore, a node with no entry is left as the tree built it.
                    if (item.IsClassType || item.IsImplementedInterface || item.IsRegion || item.IsNamedBookmarksContainer)
                    {
                        if (!item.IsExpanded)
                        {
                            expStateDataItem = new ExpandedStateDataItem(item.Path, item.IsExpanded);
                            piExpandedStateData.DataItems.Add(expStateDataItem);
                        }
                    }
                }
                if (piHistoryData != null)
                {
                    // Class nodes are never stored in history, even when they carry a history
                    // level.
                    if (item.HistoryLevel != HistoryManager.HistoryLevelNotInHistory && !item.IsClassType)
                    {
                        hdataItem = new HistoryDataItem(item.Path, item.HistoryLevel, item.LastVisitedLine, item.LastVisitedChar);
                        piHistoryData.DataItems.Add(hdataItem);
                    }
                }
                if (piFavoriteData != null)
                {
                    if (item.IsFavorite)
                    {
                        favDataItem = new FavoriteDataItem(item.Path);
                        piFavoriteData.DataItems.Add(favDataItem);
                    }
                }
                if (piInCodeHighlightData != null)
                {
                    if (item.InCodeHighlightColor != HighlightColor.None)
                    {
                        inCodeHighlightDataItem = new InCodeHighlightDataItem(item.Path, item.InCodeHighlightColor);
                        piInCodeHighlightData.DataItems.Add(inCodeHighlightDataItem);
                    }
                }

                // Leaf nodes may have null Items, so recursion happens only when a child
                // collection exists.
                if (item.Items != null)
                {
                    _CodeMapToDataStore_Helper(piHistoryData, piExpandedStateData, piFavoriteData, piInCodeHighlightData, item.Items);
                }
            }
        }

        /// <summary>
        /// Resolves a '#'-separated path one level at a time. Each segment is matched against Text
        /// with ordinal, case-sensitive equality, and the first match wins. Example: 'N#C#M' finds
        /// 'N' among the root items, then 'C' among its children, then 'M' among those. The result
        /// is null for a null or empty path, an unmatched segment, or an empty trailing segment as
        /// in 'N#'.
        /// </summary>
        CodeMapItem _GetCodeMapItemFromPath(String path, IEnumerable items)
        {
            if (String.IsNullOrEmpty(path))
            {
                return null;
            }

            // This function returns the first item in the collection that matches the name
            Func<String, CodeMapItem> fgetItemByName = name =>
            {
                if (String.IsNullOrEmpty(name))
                {
                    return null;
                }
                foreach (CodeMapItem item in items)
                {
                    if (item.Text.Equals(name))
                    {
                        return item;
                    }
                }
                return null;
            };

            int index = path.IndexOf('#');
            if (index == -1)
            {
                return fgetItemByName(path);
            }
            String currentnodename = path.Substring(0, index);
            String restofthepath = path.Substring(index + 1);

            CodeMapItem cr = fgetItemByName(currentnodename);
            if (cr != null)
            {
                return _GetCodeMapItemFromPath(restofthepath, cr.Items);
            }

            return null;
        }

    }
}
