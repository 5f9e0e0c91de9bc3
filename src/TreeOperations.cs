/*
 * Recursively expands or collapses a tree of code-map items. The change can be limited to regions
 * and can be mirrored into the editor's outlining when syncCollapsingCodeMapToEditor is set.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace SyvoRix.VELSAZA.CodeMap
{
    static class TreeOperations
    {
        public static void ExpandAll(IEnumerable items, OutliningIntegrator outlining, bool onlyRegions, bool syncCollapsingCodeMapToEditor)
        {
            try
            {
                foreach (CodeMapItem item in items)
                {
                    if (item.Items != null)
                    {
                        // With onlyRegions, non-region items keep their state, but their children
                        // are still visited so nested regions are reached.
                        if (!onlyRegions || (onlyRegions && item.IsRegion))
                        {
                            item.IsExpanded = true;
                            if (syncCollapsingCodeMapToEditor)
                                outlining.ExpandItemInCode(item);
                        }
                        ExpandAll(item.Items, outlining, onlyRegions, syncCollapsingCodeMapToEditor);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining traversal at this level and is logged.
                Common.Xout.LogExc(ex);
            }
        }

        public static void CollapseAll(IEnumerable items, OutliningIntegrator outlining, bool onlyRegions, bool syncCollapsingCodeMapToEditor)
        {
            try
            {
                foreach (CodeMapItem item in items)
                {
                    // Implemented-interface nodes and their subtrees are left untouched.
                    if (item.Items != null && !item.IsImplementedInterface)
                    {
                        // Children are collapsed before their parent, the reverse of ExpandAll,
                        // which opens the parent first.
                        CollapseAll(item.Items, outlining, onlyRegions, syncCollapsingCodeMapToEditor);
                        if (!onlyRegions || (onlyRegions && item.IsRegion))
                        {
                            item.IsExpanded = false;
                            if (syncCollapsingCodeMapToEditor)
                                outlining.CollapseItemInCode(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Xout.LogExc(ex);
            }
        }
    }
}
