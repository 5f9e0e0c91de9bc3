/*
 * Keeps collapsing and expanding in the editor in step with a code-map tree view, in both
 * directions. The constructor takes a snapshot of every "#region" collapsible into Regions, with
 * parent links, and ConnectToEvents must then be called before editor events reach the tree. An
 * editor collapse or expand is mapped to a tree item in one of two ways: by exact span match for
 * regions, or by asking the file code model for the type element on the collapsible's lines. A
 * tree action goes the other way through GetCollapsibleFromCodeMapItem. The two
 * "TriggeredManually" flags make the handlers ignore the next event after a tree-initiated action,
 * and C# outline changes are debounced by a one-second timer that rebuilds Regions and raises
 * RegionsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Threading;
using System.Timers;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
   internal partial class OutliningIntegrator
   {
      private IOutliningManager _outliningManager;
      private IWpfTextView _textView;
      private FileCodeModel2 _fcm2;
      private MyTreeView _tvw;
      private ITextSearchService _textSearchService;
      private bool _isVB;
      private bool _syncCollapsingEditorToCodeMap;
      /// <summary>
      /// GetAllRegions rebuilds this list from scratch, in the order the outlining manager returns
      /// regions, and the span and position lookups below read it directly.
      /// </summary>
      public List<Region> Regions = new List<Region>();

      /// <summary>
      /// Set just before the tree asks the editor to collapse. The next RegionsCollapsed event
      /// clears it and is otherwise ignored, so the tree is not collapsed a second time by its own
      /// request.
      /// </summary>
      public bool CollapseTriggeredManually { get; set; }
      /// <summary>
      /// Plays the same role as CollapseTriggeredManually, for RegionsExpanded events.
      /// </summary>
      public bool ExpandTriggeredManually { get; set; }

      public OutliningIntegrator(IOutliningManager outliningManager, IWpfTextView textView, FileCodeModel2 fcm2, MyTreeView tvw, ITextSearchService textSearchService, OptionsManager optionsManager)
      {
         CollapseTriggeredManually = false;
         ExpandTriggeredManually = false;

         _outliningManager = outliningManager;
         _textView = textView;
         _fcm2 = fcm2;
         
         // The option is read only once, here. If it changes later, this instance does not pick up
         // the new value.
         _syncCollapsingEditorToCodeMap = (bool)optionsManager.LoadOption(OptionKind.SyncCollapsingEditorToCodeMap);

         try
         {
            // If the language cannot be read, _isVB stays false and the file is treated as C#.
            _isVB = (_fcm2.Language == EnvDTE.CodeModelLanguageConstants.vsCMLanguageVB);
         }
         catch { }
         _tvw = tvw;
         _textSearchService = textSearchService;

         try
         {
            // Regions is filled here so that lookups work before any change event has arrived.
            GetAllRegions();
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
      }

      #region ConnectToEvents
      /// <summary>
      /// Calling this more than once attaches each handler more than once.
      /// </summary>
      public void ConnectToEvents()
      {
         //sync editor collpasing with codemap
         _outliningManager.RegionsCollapsed += new EventHandler<RegionsCollapsedEventArgs>(_outliningManager_RegionsCollapsed);
         _outliningManager.RegionsExpanded += new EventHandler<RegionsExpandedEventArgs>(_outliningManager_RegionsExpanded);
         // VB files get no change handler. Their Regions list is therefore rebuilt only by the
         // constructor and by ExpandRegionAtPostion.
         if (!_isVB)
         {
            _outliningManager.RegionsChanged += new EventHandler<RegionsChangedEventArgs>(_outliningManager_RegionsChanged);
         }
      }
      #endregion


      #region RegionsChanged
      /// <summary>
      /// Raised after the debounced refresh has rebuilt Regions, so subscribers can read the new
      /// list.
      /// </summary>
      public event EventHandler RegionsChanged;
      protected void OnRegionsChanged()
      {
         // The handler is copied to a local so that a subscriber detaching between the null check
         // and the call does not cause a null call.
         EventHandler handler = RegionsChanged;
         if (handler != null)
         {
            handler(this, new EventArgs());
         }
      }

      private void _outliningManager_RegionsChanged(object sender, RegionsChangedEventArgs e)
      {
         try
         {
            // The timer is created on the first change, bound to the current dispatcher.
            // ApplicationIdle priority means the tick waits until the UI is idle.
            if (_timerTimedRegionsRefresh == null)
            {
               _timerTimedRegionsRefresh = new System.Windows.Threading.DispatcherTimer(
                  new TimeSpan(0, 0, 1),
                  System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                  _timerTimedRegionsRefresh_Tick,
                  System.Windows.Threading.Dispatcher.CurrentDispatcher);
            }
            // Changes that arrive while the timer is running do not restart it. A burst of edits
            // therefore produces one refresh about a second after the first change, not after the
            // last one.
            if (!_timerTimedRegionsRefresh.IsEnabled)
            {
               _timerTimedRegionsRefresh.Start(); 
            }
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
      }

      System.Windows.Threading.DispatcherTimer _timerTimedRegionsRefresh;
    private void _timerTimedRegionsRefresh_Tick(object sender, EventArgs e)
      {
         try
         {
            // Stopping the timer here makes each start fire once; the next RegionsChanged event
            // starts it again.
            if (_timerTimedRegionsRefresh.IsEnabled)
            {
               _timerTimedRegionsRefresh.Stop();
            }
            GetAllRegions();
            OnRegionsChanged();
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
      }

      #endregion
	  
      #region sync editor collpasing with codemap
      /// <summary>
      /// Event handling on regions expanded in editor. Recognise CodeMapItems that are expanded and expand the associated tree items.
      /// </summary>
      private void _outliningManager_RegionsExpanded(object sender, RegionsExpandedEventArgs e)
      {
         if (ExpandTriggeredManually)
         {
            ExpandTriggeredManually = false;
            return;
         }

         if (!_syncCollapsingEditorToCodeMap)
            return;

         try
         {
            // Tree animations are turned off before items are toggled in response to editor
            // events.
            _tvw.UseAnimations = false;
            CodeMapItem rgm;
           
            // A collapsible that maps to no tree item gives null and is skipped.
            foreach (ICollapsible collapsible in e.ExpandedRegions)
            {
               rgm = _GetCodeMapItemFromCollapsible(collapsible);
               if (rgm != null)
               {
                  rgm.IsExpanded = true;
               }
            }
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
      }


      /// <summary>
      /// Event handling on regions collpased in editor. Recognise CodeMapItems that are collapsed and collapse the associated tree items.
      /// </summary>
      private void _outliningManager_RegionsCollapsed(object sender, RegionsCollapsedEventArgs e)
      {
         if (CollapseTriggeredManually)
         {
            CollapseTriggeredManually = false;
            return;
         }

         if (!_syncCollapsingEditorToCodeMap)
            return;

         try
         {
            _tvw.UseAnimations = false;
            CodeMapItem rgm;
            foreach (ICollapsible collapsible in e.CollapsedRegions)
            {
               rgm = _GetCodeMapItemFromCollapsible(collapsible);
               if (rgm != null)
               {
                  rgm.IsExpanded = false;
               }
            }
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
      }
      #endregion

      #region GetCollapsibleFromCodeMapItem
      public ICollapsible GetCollapsibleFromCodeMapItem(CodeMapItem item)
      {
         // Every tracking span in this lookup is resolved against the buffer as it is now.
         ITextSnapshot textSnapshot = _textView.TextBuffer.CurrentSnapshot;

         // For a type item, the region is found by probing a single character just past the first
         // "{" (C#) or the element name (VB), searched from the start of the element's first line.
         if (item.IsClassType)
         {
            var ce = item.CodeElement;
            ITextSnapshotLine tsl = null;
            try
            {
               // EnvDTE lines are 1-based and snapshot lines are 0-based, hence the minus one. An
               // out-of-range line leaves tsl null, and the method then returns null.
               tsl = textSnapshot.GetLineFromLineNumber(ce.StartPoint.Line - 1);
            }
            catch { }
            if (tsl != null)
            {
               int lineStart = tsl.Start;

               try
               {
                  // In C# the first "{" at or after the line start is taken, even if it sits on a
                  // later line. VB has no braces, so the name is searched instead. Passing false
                  // for wraparound stops a match from being taken earlier in the buffer.
                  string searchText = _isVB ? ce.Name : "{";
                  FindData fd = new FindData(searchText, tsl.Snapshot);
                  SnapshotSpan? ss = null;
                  try
                  {
                     ss = _textSearchService.FindNext(lineStart, false, fd);
                  }
                  catch { }
                  // With no match, the probe stays at the start of the line. Example: a brace
                  // found at position 120 moves the probe to 121, just inside the body.
                  if (ss.HasValue)
                  {
                     lineStart = ss.Value.Start.Position + 1;
                  }

                  SnapshotSpan span2 = new SnapshotSpan(tsl.Snapshot, lineStart, 1);
                  // Every region that intersects the one-character probe can come back, including
                  // enclosing ones. The code takes the last one listed.
                  var collapsibles = _outliningManager.GetAllRegions(span2);
                  if (collapsibles.Count() > 0)
                  {
                     // get last ICollapsible
                     return collapsibles.Last();
                  }
               }
               catch (Exception x)
               {
                  Xout.LogExc(x);
               }
            }
         }
         else if (item.IsRegion)
         {

            // For a region item, the item's extent must first equal an entry in Regions exactly.
            // Then, among the collapsibles on that span, the one whose collapsed text equals the
            // region name is chosen.
            Func<ICollapsible, bool> dlgt = null;

            var region = GetRegion(item.RegionExtent);
            if (region != null)
            {
               try
               {
                  // Querying the region's span can also return nested or overlapping collapsibles,
                  // which is why the name filter below is needed.
                  var listcc = _outliningManager.GetAllRegions(region.Extent.GetSpan(textSnapshot));

                  if (dlgt == null)
                  {
                     dlgt = delegate(ICollapsible i)
                     {
                        return (i.CollapsedForm != null && i.CollapsedForm.ToString().Equals(region.Name));
                     };
                  }
                  if (listcc.Count() > 0)
                  {
                     // get first ICollapsible
                     return listcc.First(dlgt);
                  }
               }
               catch (Exception x)
               {
                  Xout.LogExc(x);
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Turns an editor collapsible back into a tree item. A non-region collapsible is resolved
      /// through the code model at its lines; a "#region" collapsible is matched by span.
      /// </summary>
      private CodeMapItem _GetCodeMapItemFromCollapsible(ICollapsible collapsible)
      {
         try
         {
            if (!CollapsibleIsRegion(collapsible))
            {
               Span span = collapsible.Extent.GetSpan(collapsible.Extent.TextBuffer.CurrentSnapshot);
               // The code model needs an EnvDTE EditPoint on the document text. If the document
               // object is not a TextDocument, the result is null.
               TextDocument td = _fcm2.Parent.Document.Object("TextDocument") as TextDocument;
               if (td != null)
               {
                  EditPoint editPoint = null;
                  try
                  {
                     editPoint = td.CreateEditPoint(null);
                  }
                  catch { }
                  if (editPoint != null)
                  {
                     SnapshotPoint startPoint = collapsible.Extent.GetStartPoint(collapsible.Extent.TextBuffer.CurrentSnapshot);

                     // Adding one converts 0-based snapshot lines to the 1-based lines of the code
                     // model. Both the start line and the end line are checked later.
                     int lnStart = startPoint.GetContainingLine().LineNumber + 1;
                     SnapshotPoint endPoint = collapsible.Extent.GetEndPoint(collapsible.Extent.TextBuffer.CurrentSnapshot);
                     int lnEnd = endPoint.GetContainingLine().LineNumber + 1;
                     string text = startPoint.GetContainingLine().GetText();
                     // TrimStart with an empty array trims whitespace, so offs is the 1-based
                     // column of the first non-blank character. For "    class A", 11 - 7 + 1
                     // gives 5.
                     int offs = text.Length - text.TrimStart(new char[] { }).Length + 1;
                     try
                     {
                        editPoint.MoveToLineAndOffset(lnStart, offs);
                     }
                     catch
                     {
                        Xout.LogInf("MoveToLineAndOffset failed, lineNumber: " + lnStart);
                        return null;
                     }
                     try
                     {
                        // The collapsible starts on the declaration line, so the element part
                        // chosen here must report that same line for the element to be accepted.
                        vsCMPart cmPart_DefName;
                        //beginning of M,F,P,Class or Namespace in C#
                        //beginning of DefName in VB
                        if (_isVB)
                        {
                           cmPart_DefName = vsCMPart.vsCMPartName;
                        }
                        else
                        {
                           cmPart_DefName = vsCMPart.vsCMPartNavigate;
                        }

                        Func<EditPoint, vsCMElement, CodeElement> dlgtElementFromPoint = delegate(EditPoint editPt, vsCMElement vsme)
                        {
                           CodeElement ce = _fcm2.CodeElementFromPoint(editPt, vsme);
                           if (null != ce && lnStart == ce.GetStartPoint(cmPart_DefName).Line && lnEnd == ce.EndPoint.Line)
                              return ce;
                           else
                              return null;
                        };

                        // Kinds are tried in this order: class, enum, struct, interface, and then,
                        // for VB only, function-invoke statements. The first kind that passes the
                        // line test wins.
                        CodeElement ceFromPoint = dlgtElementFromPoint(editPoint, vsCMElement.vsCMElementClass);
                        if (ceFromPoint != null)
                        {
                           return _GetCodeMapItemFromCodeElement(ceFromPoint, _tvw.Items);
                        }

                        ceFromPoint = dlgtElementFromPoint(editPoint, vsCMElement.vsCMElementEnum);
                        if (ceFromPoint != null)
                        {
                           return _GetCodeMapItemFromCodeElement(ceFromPoint, _tvw.Items);
                        }

                        ceFromPoint = dlgtElementFromPoint(editPoint, vsCMElement.vsCMElementStruct);
                        if (ceFromPoint != null)
                        {
                           return _GetCodeMapItemFromCodeElement(ceFromPoint, _tvw.Items);
                        }

                        ceFromPoint = dlgtElementFromPoint(editPoint, vsCMElement.vsCMElementInterface);
                        if (ceFromPoint != null)
                        {
                           return _GetCodeMapItemFromCodeElement(ceFromPoint, _tvw.Items);
                        }

                        if (_isVB)
                        {
                           ceFromPoint = dlgtElementFromPoint(editPoint, vsCMElement.vsCMElementFunctionInvokeStmt);
                           if (ceFromPoint != null)
                           {
                              return _GetCodeMapItemFromCodeElement(ceFromPoint, _tvw.Items);
                           }
                        }
                     }
                     catch
                     {
                        // Any failure from the code model during this lookup gives null instead of
                        // an exception.
                        return null;
                     }
                  }
               }
            }
            else
            {
               // A region collapsible with no collapsed text gets no tree item.
               if (collapsible.CollapsedForm != null)
               {
                  return _GetFirstCodeMapItemRegion(collapsible.Extent, _tvw.Items);
               }
            }
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
         return null;
      }

      /// <summary>
      /// Searches the tree depth-first for the first region item whose extent, resolved in the
      /// current snapshot, equals the given span exactly. It descends into region items and into
      /// items with children.
      /// </summary>
      CodeMapItem _GetFirstCodeMapItemRegion(ITrackingSpan extentToMatch, IEnumerable items)
      {
         if (items != null)
         {
            ITextSnapshot textSnapshot = _textView.TextBuffer.CurrentSnapshot;
            var spanExtentToMatch = extentToMatch.GetSpan(textSnapshot);
            foreach (CodeMapItem item in items)
            {
               if (item.IsRegion)
               {
                  var span = item.RegionExtent.GetSpan(textSnapshot);
                  if (span.Equals(spanExtentToMatch))
                  {
                     return item;
                  }
               }
               if (item.HasChildren || item.IsRegion)
               {
                  CodeMapItem foundItem = _GetFirstCodeMapItemRegion(extentToMatch, item.Items);
                  if (foundItem != null)
                  {
                     return foundItem;
                  }
               }
            }
         }
         return null;
      }

      
      /// <summary>
      /// Searches the tree depth-first for the item holding the given CodeElement. The == here
      /// compares object references.
      /// </summary>
      CodeMapItem _GetCodeMapItemFromCodeElement(CodeElement ce, IEnumerable items)
      {
         if (items != null)
         {
            foreach (CodeMapItem item in items)
            {
               if (item.CodeElement == ce)
                  return item;

               if (item.Items != null)
               {
                  CodeMapItem foundItem = _GetCodeMapItemFromCodeElement(ce, item.Items);
                  if (foundItem != null)
                  {
                     return foundItem;
                  }
               }
            }
         }
         return null;
      }
      #endregion

      #region ExpandItemInCode
      /// <summary>
      /// Only type items and region items have collapsibles to expand; any other item is ignored.
      /// </summary>
      public void ExpandItemInCode(CodeMapItem item)
      {
         try
         {
            if (item.IsClassType || item.IsRegion)
            {
               var collapsible = GetCollapsibleFromCodeMapItem(item);
               if (collapsible != null)
               {
                  // Set before Expand is called, so the RegionsExpanded event it causes is not
                  // mirrored back into the tree.
                  ExpandTriggeredManually = true;
                  try
                  {
                     // The as cast gives null when the collapsible is not collapsed. Any failure
                     // from Expand is logged only as information.
                     _outliningManager.Expand(collapsible as ICollapsed);
                  }
                  catch (Exception x)
                  {
                     Xout.LogInf(x.Message);
                  }
               }
            }
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
      }

      public void CollapseItemInCode(CodeMapItem item)
      {
         try
         {
            if (item.IsClassType)
            {
               // A type whose start and end are on the same line is skipped before any lookup.
               if (item.CodeElement.StartPoint.Line == item.CodeElement.EndPoint.Line)
               {
                  // one liner
                  return;
               }
            }

            if (item.IsClassType || item.IsRegion)
            {
               var collapsible = GetCollapsibleFromCodeMapItem(item);
               if (collapsible != null)
               {
                  // As in ExpandItemInCode, this marks the next RegionsCollapsed event as the
                  // tree's own.
                  CollapseTriggeredManually = true;
                  try
                  {
                     _outliningManager.TryCollapse(collapsible);
                  }
                  catch (Exception x)
                  {
                     Xout.LogInf(x.Message);
                  }
               }
            }
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
      }
      #endregion

      #region _ExpandRegionAtPosition
      // In case that region is selected in CodeMap, expand this region in editor
      public void ExpandRegionAtPostion(int position)
      {
         try
         {
            // Regions is rebuilt first so that the position is matched against the current
            // outline. This is also how VB files, which have no change handler, get a fresh list.
            GetAllRegions();
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
         // Picks the first entry in Regions whose span contains the position. This can be an
         // enclosing region rather than the innermost one.
         Region currentRegion = GetRegion(position);
         if (currentRegion != null)
         {
            try
            {
               // ExpandTriggeredManually is not set here, so the resulting event is handled like a
               // user action in the editor and the tree follows it.
               _outliningManager.Expand(currentRegion.Collapsible as ICollapsed);
            }
            catch (Exception x)
            {
               Xout.LogExc(x);
            }
         }
      }

      #endregion


      #region Region-Methods
      /// <summary>
      /// A case-insensitive prefix test on the hint text. A null collapsible or a null hint gives
      /// false.
      /// </summary>
      private bool CollapsibleIsRegion(ICollapsible collapsible)
      {
         //an untoggled C# region has an ICollapsible with CollapsedHintForm = "#region" and CollapsedForm = e.g. Hello World
         //a VB region has an ICollapsible with CollapsedHintForm = "" and CollapsedForm = e.g. Hello World
         if (collapsible != null && collapsible.CollapsedHintForm != null && collapsible.CollapsedHintForm.ToString().StartsWith("#region", true, null))
            return true;
         else
            return false;
      }

      public void GetAllRegions()
      {
         try
         {
            var currentSnapshot = _textView.TextBuffer.CurrentSnapshot;

            IEnumerable<ICollapsible> aRegions = null;
            try
            {
               // The whole current snapshot is queried. If the query throws, the method returns
               // early and Regions keeps its previous contents.
               aRegions = _outliningManager.GetAllRegions(new SnapshotSpan(currentSnapshot, 0, currentSnapshot.Length));
            }
            catch { }
            if (aRegions == null)
               return;

            // Applies the same "#region" prefix test as CollapsibleIsRegion. A null hint throws
            // inside the delegate and is treated as not a region.
            Func<ICollapsible, bool> dlgt = delegate(ICollapsible reg)
            {
               //beware of #line in C# fcm2.CodeElements does not contain a region code element for this region! 
               bool retVal = false;
               try
               {
                  retVal = reg.CollapsedHintForm.ToString().StartsWith("#region", true, null);
               }
               catch { }
               return retVal;
            };

            // Where is lazy, so the filter actually runs in the loop below, after Regions has been
            // cleared.
            aRegions = aRegions.Where(dlgt);

            // The list is cleared and refilled in place, so existing references to Regions see the
            // new contents.
            Regions.Clear();
            foreach (ICollapsible collapsible in aRegions)
            {
               if (collapsible.CollapsedForm != null)
               {
                  Region newRegion = new Region(collapsible.CollapsedForm.ToString(), collapsible.Extent, collapsible);
                  Region parentregion = null;
                  // The parent is the most recently added region whose span contains the new one.
                  // Example: with A [0,500) and then B [100,200) added, a new C [120,150) meets B
                  // first, so B becomes its parent. Reverse<Region>() is the LINQ form and leaves
                  // the list's order unchanged.
                  foreach (Region reg in new List<Region>(Regions).Reverse<Region>())
                  {
                     if (reg.Extent.GetSpan(currentSnapshot).Contains(newRegion.Extent.GetSpan(currentSnapshot)))
                     {
                        parentregion = reg;
                        break;
                     }
                  }
                  newRegion.ParentRegion = parentregion;

                  Regions.Add(newRegion);
               }
            }
         }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
      }

      /// <summary>
      /// On each line of a file, you can have nested regions. All regions can be nested into each other.
      /// This function gets the region that covers the line of the given CodeElement ce and using the
      /// smallest extension on this line.
      /// </summary>
      /// <param name="ce"> any CodeElement</param>
      /// <returns>Region that contains startline of the given code element with the smallest size.</returns>
      public Region GetRegionForCodeElement(CodeElement ce)
      {
         if (ce == null)
            return null;
         try
         {
            var currentSnapshot = _textView.TextBuffer.CurrentSnapshot;

            int startLineCE = -1;
            try
            {
               startLineCE = ce.StartPoint.Line;
            }
            catch { }
            if (startLineCE == -1)
               return null;

            var matchingRegions = Regions.Where(x => x.Extent.GetStartPoint(currentSnapshot).GetContainingLine().LineNumber + 1 < startLineCE &&
                                                x.Extent.GetEndPoint(currentSnapshot).GetContainingLine().LineNumber + 1 > startLineCE).ToList();

            //There can be more than one region that matches, select the one with the highest
            //start position on the editor.
            if (matchingRegions.Count > 0)
            {
               // Among regions that all span the element's line, the one with the latest header
               // line is kept. On a tie, the earlier list entry wins.
               Region matchRegion = matchingRegions[0];
               int maxRegStart = matchRegion.Extent.GetStartPoint(currentSnapshot).GetContainingLine().LineNumber;

               for (int i = 1; i <= matchingRegions.Count - 1; i++)
               {
                  int nextRegStart = matchingRegions[i].Extent.GetStartPoint(currentSnapshot).GetContainingLine().LineNumber;
                  if (nextRegStart > maxRegStart)
                  {
                     matchRegion = matchingRegions[i];
                     maxRegStart = nextRegStart;
                  }
               }
               return matchRegion;
            }
         }
         catch (ThreadAbortException) { }
         catch (Exception x)
         {
            Xout.LogExc(x);
         }
         return null;
      }

      /// <summary>
      /// Matches by exact span equality in the current snapshot. If nothing matches, First throws
      /// and null is returned.
      /// </summary>
      public Region GetRegion(ITrackingSpan regionExtent)
      {
         Region retItem = null;
         // The span is resolved outside the try, so a null argument throws to the caller.
         var spanRegionExtent = regionExtent.GetSpan(_textView.TextBuffer.CurrentSnapshot);
         try
         {
            retItem = Regions.First(x => x.Extent.GetSpan(_textView.TextBuffer.CurrentSnapshot).Equals(spanRegionExtent));
         }
         catch
         {
         }
         return retItem;
      }

      /// <summary>
      /// Returns the first region in list order whose span contains the position, or null. A span's
      /// end position does not count as contained.
      /// </summary>
      public Region GetRegion(int position)
      {
         Region retItem = null;
         try
         {
            retItem = Regions.First(x => x.Extent.GetSpan(_textView.TextBuffer.CurrentSnapshot).Contains(position));
         }
         catch
         {
         }
         return retItem;
      }
      #endregion
   }
}
