/*
 * Static helpers used by the code map and related features. They restart timers, map a code
 * element's automation-model text points to editor snapshot positions, and show a busy message.
 * They also collect the solution's projects, move the caret to a code element, and bridge legacy
 * text views and buffers to the WPF editor and file names. Most helpers catch exceptions, log them
 * through Xout and return null, false, an empty list or an empty string, so callers check the
 * result instead of catching. Positions convert between the automation model's 1-based lines and
 * columns and the editor's 0-based snapshot offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Windows.Threading;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace SyvoRix.VELSAZA.Common
{
    #region Support
    /// <summary>
    /// Helpers shared by the code map, the scroll map and the global history.
    /// </summary>
    internal static class Support
    {
        /// <summary>
        /// Project kind GUIDs, compared with Project.Kind without regard to case in
        /// _AddLegalProjects.
        /// </summary>
        private const string _vsProjectKindSolutionFolder = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";
        private const string _vsProjectKindUnloaded = "{67294A52-A4F0-11D2-AA88-00C04F688DDE}";
        private const string _vsProjectKindMisc = "{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}";
        /// <summary>
        /// Key under which a legacy view's IVsUserData holds its IWpfTextViewHost; GetWpfTextView
        /// passes a local copy by ref.
        /// </summary>
        private static readonly Guid _guidIWpfTextViewHost = new Guid("8C40265E-9FDB-4F54-A0FD-EBB72B7D0476");

        /// <summary>
        /// Stops and starts the timer again.
        /// </summary>
        /// <param name="timer"></param>
        //=========================================================================================
        public static void RestartTimer(DispatcherTimer timer)
        //=========================================================================================
        {
            if (timer == null)
            {
                return;
            }
            // Stopping and then starting resets the interval, so Tick fires one full interval
            // after the latest call. Calling this repeatedly keeps postponing the tick.
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// The span from the element's start point to its end point on the view's current snapshot.
        /// </summary>
        /// <param name="ce"></param>
        /// <param name="view"></param>
        /// <returns>null when ce is null or on failure</returns>
        //=========================================================================================
        public static SnapshotSpan? GetCodeElementBodySpan(CodeElement2 ce, ITextView view)
        //=========================================================================================
        {
            if (ce == null || view == null)
            {
                return null;
            }

            try
            {
                // Both points are mapped onto the same current snapshot, so the span describes the
                // buffer as it is now.
                ITextSnapshot snapshot = view.TextBuffer.CurrentSnapshot;
                int start = _GetPosition(snapshot, ce.StartPoint);
                int end = _GetPosition(snapshot, ce.EndPoint);
                // If the end maps before the start, Math.Max collapses the span to an empty one at
                // start, and FromBounds does not throw. Example: start 120 and end 110 give the
                // empty span 120..120.
                return new SnapshotSpan(snapshot, Span.FromBounds(start, Math.Max(start, end)));
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
                return null;
            }
        }

        //=========================================================================================
        private static int _GetPosition(ITextSnapshot snapshot, TextPoint point)
        //=========================================================================================
        {
            ITextSnapshotLine line = snapshot.GetLineFromLineNumber(point.Line - 1);
            return Math.Min(line.Start.Position + point.LineCharOffset - 1, line.End.Position);
        }

        /// <summary>
        /// Tells the user that the operation cannot run now.
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="operation"></param>
        //=========================================================================================
        public static void DisplayMessage(MessageKind kind, string operation)
        //=========================================================================================
        {
            try
            {
                // Modal box with the operation name in quotes, for example "'Rename' cannot be
                // performed right now..."; it blocks until the user closes it.
                MessageBox.Show(string.Format("'{0}' cannot be performed right now, another editing operation is in progress. Please try again.", operation),
                    "VelsaZa Code Map", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        /// <summary>
        /// The solution's loaded projects, solution folders walked into; never null.
        /// </summary>
        /// <param name="dte2"></param>
        /// <returns></returns>
        //=========================================================================================
        public static IEnumerable<Project> GetLegalProjects(DTE2 dte2)
        //=========================================================================================
        {
            // Created before the try, so a failure partway through the walk still returns the
            // projects gathered up to that point.
            List<Project> projects = new List<Project>();
            try
            {
                if (dte2 != null && dte2.Solution != null)
                {
                    foreach (Project project in dte2.Solution.Projects)
                    {
                        _AddLegalProjects(project, projects);
                    }
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            return projects;
        }

        //=========================================================================================
        private static void _AddLegalProjects(Project project, List<Project> projects)
        //=========================================================================================
        {
            if (project == null)
            {
                return;
            }

            string kind = project.Kind;
            // A solution folder is not itself added. The SubProject of each of its items is walked
            // recursively, so folders nested at any depth are flattened into the one list.
            if (string.Equals(kind, _vsProjectKindSolutionFolder, StringComparison.OrdinalIgnoreCase))
            {
                if (project.ProjectItems != null)
                {
                    foreach (ProjectItem item in project.ProjectItems)
                    {
                        // An item whose SubProject is null is discarded by the null check at the
                        // top of the next call.
                        _AddLegalProjects(item.SubProject, projects);
                    }
                }
            }
            else if (!string.Equals(kind, _vsProjectKindUnloaded, StringComparison.OrdinalIgnoreCase) &&
                     !string.Equals(kind, _vsProjectKindMisc, StringComparison.OrdinalIgnoreCase))
            {
                // Each kind other than solution folder, unloaded and miscellaneous is kept.
                projects.Add(project);
            }
        }

        /// <summary>
        /// Moves the caret to the start (or end) of the code element.
        /// </summary>
        /// <returns>true on success</returns>
        //=========================================================================================
        public static bool NavigateTo(CodeElement ce, IWpfTextView view, bool goToEnd)
        //=========================================================================================
        {
            try
            {
                if (ce == null || view == null)
                {
                    return false;
                }

                // Focus is moved only when neither the view nor any of its parts already has it.
                if (!view.HasAggregateFocus)
                {
                    view.VisualElement.Focus();
                }

                // The caret is moved through the automation document of the element's own project
                // item; view itself only receives focus.
                TextDocument td = ce.ProjectItem.Document.Object("TextDocument") as TextDocument;
                if (td == null || td.Selection == null)
                {
                    return false;
                }

                // Passing false for the extend argument collapses the selection onto the point;
                // TryToShow then scrolls that point into view.
                td.Selection.MoveToPoint(goToEnd ? ce.EndPoint : ce.StartPoint, false);
                td.Selection.AnchorPoint.TryToShow();
                return true;
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
                return false;
            }
        }

        /// <summary>
        /// The WPF text view behind a legacy text view; null when it has none.
        /// </summary>
        /// <param name="vTextView"></param>
        /// <returns></returns>
        //=========================================================================================
        public static IWpfTextView GetWpfTextView(IVsTextView vTextView)
        //=========================================================================================
        {
            // A view that does not implement IVsUserData yields null, and so does a null
            // vTextView, since as on null gives null.
            IVsUserData userData = vTextView as IVsUserData;
            if (userData == null)
            {
                return null;
            }

            object holder;
            Guid guidViewHost = _guidIWpfTextViewHost;
            // The HRESULT of GetData is not checked; if the lookup fails, holder is not a view
            // host and the as cast below turns it into null.
            userData.GetData(ref guidViewHost, out holder);
            IWpfTextViewHost viewHost = holder as IWpfTextViewHost;
            return viewHost == null ? null : viewHost.TextView;
        }

        /// <summary>
        /// The bare file name of the buffer's document; "" when unknown.
        /// </summary>
        /// <param name="textBuffer"></param>
        /// <returns></returns>
        //=========================================================================================
        public static string GetFileNameForTextBuffer(ITextBuffer textBuffer)
        //=========================================================================================
        {
            try
            {
                ITextDocument document;
                // The document is read from the buffer's property bag under the ITextDocument
                // type; a buffer without one falls through to the empty string.
                if (textBuffer != null && textBuffer.Properties.TryGetProperty(typeof(ITextDocument), out document) && document != null)
                {
                    // Only the last path segment is kept, for example src\Foo.cs gives Foo.cs.
                    return Path.GetFileName(document.FilePath) ?? string.Empty;
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            return string.Empty;
        }
    }
    #endregion
}
