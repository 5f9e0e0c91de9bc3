/*
 * Tests two Support helpers with Moq mocks of EnvDTE and the editor text model. GetLegalProjects
 * walks the solution's projects and descends into solution folders through each ProjectItem's
 * SubProject. It returns the kept projects by Kind, and nothing for a null DTE2.
 * GetCodeElementBodySpan turns a code element's StartPoint and EndPoint into a SnapshotSpan of the
 * view's current snapshot, or null for a null element.
 */
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Moq;
using SyvoRix.VELSAZA.Common;
using Xunit;

namespace CodeMap.Tests
{
    /// <summary>The rules the global shortcuts, highlights and scroll map rest on.</summary>
    public class SupportTests
    {
        /// <summary>
        /// Kind strings given to the mock projects; a project's Kind decides whether the walk
        /// enters it, skips it or keeps it.
        /// </summary>
        private const string SolutionFolderKind = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";
        private const string UnloadedKind = "{67294A52-A4F0-11D2-AA88-00C04F688DDE}";
        private const string MiscFilesKind = "{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}";
        private const string CSharpKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";

        private static Project MockProject(string name, string kind, params Project[] subProjects)
        {
            Mock<ProjectItems> items = new Mock<ProjectItems>();
            // The enumerator is built on each call, wrapping each given sub-project in a
            // ProjectItem mock through SubProject.
            items.Setup(i => i.GetEnumerator()).Returns(() => subProjects.Select(p => Mock.Of<ProjectItem>(pi => pi.SubProject == p)).GetEnumerator());
            return Mock.Of<Project>(p => p.Name == name && p.Kind == kind && p.ProjectItems == items.Object);
        }

        [Fact]
        public void LegalProjectsWalkSolutionFoldersAndSkipUnloadedAndMiscellaneousFiles()
        {
            // Expected result App then Lib. Folder is entered but not returned itself, Gone inside
            // it is left out, and so is Misc.
            List<Project> top = new List<Project>
            {
                MockProject("App", CSharpKind),
                MockProject("Folder", SolutionFolderKind, MockProject("Lib", CSharpKind), MockProject("Gone", UnloadedKind)),
                MockProject("Misc", MiscFilesKind)
            };
            Mock<Projects> projects = new Mock<Projects>();
            projects.Setup(p => p.GetEnumerator()).Returns(() => top.GetEnumerator());
            DTE2 dte2 = Mock.Of<DTE2>(d => d.Solution == Mock.Of<Solution>(s => s.Projects == projects.Object));

            Assert.Equal(new[] { "App", "Lib" }, Support.GetLegalProjects(dte2).Select(p => p.Name));
            Assert.Empty(Support.GetLegalProjects(null));
        }

        [Fact]
        public void BodySpanRunsFromTheElementsStartPointToItsEndPoint()
        {
            Mock<ITextSnapshot> snapshot = new Mock<ITextSnapshot>();
            snapshot.SetupGet(s => s.Length).Returns(100);
            foreach (int number in new[] { 1, 3 })
            {
                int lineStart = number * 20;
                snapshot.Setup(s => s.GetLineFromLineNumber(number)).Returns(Mock.Of<ITextSnapshotLine>(l =>
                    l.Start == new SnapshotPoint(snapshot.Object, lineStart) && l.End == new SnapshotPoint(snapshot.Object, lineStart + 15)));
            }
            ITextView view = Mock.Of<ITextView>(v => v.TextBuffer.CurrentSnapshot == snapshot.Object);
            CodeElement2 ce = Mock.Of<CodeElement2>(c =>
                c.StartPoint == Mock.Of<TextPoint>(p => p.Line == 2 && p.LineCharOffset == 5) &&
                c.EndPoint == Mock.Of<TextPoint>(p => p.Line == 4 && p.LineCharOffset == 2));

            SnapshotSpan? span = Support.GetCodeElementBodySpan(ce, view);

            // Start 20 + (5 - 1) = 24 and end 60 + (2 - 1) = 61, since LineCharOffset is one-based
            // as well.
            Assert.Equal(Span.FromBounds(24, 61), span.Value.Span);
            Assert.Null(Support.GetCodeElementBodySpan(null, view));
        }
    }
}
