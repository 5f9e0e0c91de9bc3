/*
 * Tests ProjectRepository and the global history DataAccessor against mocked EnvDTE projects and
 * project items. The first test checks four things: stores are keyed by project full name
 * regardless of letter case, a new store gets the project's name and a global history container,
 * and a null project or an empty full name gets no store. The second test writes a global history
 * for a project item into the repository and reads it back into an empty collection, checking what
 * survives the round trip.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using EnvDTE;
using Moq;
using SyvoRix.VELSAZA.CodeMap;
using DataAccessor = SyvoRix.VELSAZA.CodeMap.GlobalHistory.DataAccessor;
using SyvoRix.VELSAZA.CodeMap.GlobalHistory;
using SyvoRix.VELSAZA.Common;
using Xunit;

namespace CodeMap.Tests
{
    /// <summary>The per-project stores kept while Visual Studio runs.</summary>
    [Collection("Registry")]
    public class DataStoreTests
    {
        /// <summary>
        /// Name is App for every mock, so only FullName tells the projects apart.
        /// </summary>
        private static Mock<Project> MockProject(string fullName)
        {
            Mock<Project> project = new Mock<Project>();
            project.SetupGet(p => p.FullName).Returns(fullName);
            project.SetupGet(p => p.Name).Returns("App");
            return project;
        }

        /// <summary>
        /// get_FileNames(0) is the accessor form of FileNames[0]. The item carries its file path
        /// and its ContainingProject.
        /// </summary>
        private static ProjectItem MockProjectItem(Project project, string fileName)
        {
            Mock<ProjectItem> item = new Mock<ProjectItem>();
            item.Setup(i => i.get_FileNames(0)).Returns(fileName);
            item.SetupGet(i => i.ContainingProject).Returns(project);
            return item.Object;
        }

        [Fact]
        public void RepositoryKeepsOneInitializedStorePerProject()
        {
            ProjectRepository<SyvoRix.VELSAZA.CodeMap.GlobalHistory.ProjectData> repository = new ProjectRepository<SyvoRix.VELSAZA.CodeMap.GlobalHistory.ProjectData>();

            SyvoRix.VELSAZA.CodeMap.GlobalHistory.ProjectData first = repository.GetProjectData(MockProject(@"C:\src\App.csproj").Object);
            // Same path as first, in different letter case; Assert.Same below requires the very
            // same store object back.
            SyvoRix.VELSAZA.CodeMap.GlobalHistory.ProjectData again = repository.GetProjectData(MockProject(@"c:\SRC\app.csproj").Object);
            SyvoRix.VELSAZA.CodeMap.GlobalHistory.ProjectData other = repository.GetProjectData(MockProject(@"C:\src\Lib.csproj").Object);

            Assert.Same(first, again);
            Assert.NotSame(first, other);
            Assert.Equal("App", first.ProjectName);
            Assert.NotNull(first.ProjectGlobalHistoryData);
            // Two stores, App (asked for twice) and Lib, counted before the null and empty-name
            // cases are tried.
            Assert.Equal(2, repository.ProjectDataStores.Count());
            Assert.Null(repository.GetProjectData(null));
            Assert.Null(repository.GetProjectData(MockProject(string.Empty).Object));
        }

        [Fact]
        public void GlobalHistoryRoundTripsThroughTheRepository()
        {
            ProjectRepository<SyvoRix.VELSAZA.CodeMap.GlobalHistory.ProjectData> repository = new ProjectRepository<SyvoRix.VELSAZA.CodeMap.GlobalHistory.ProjectData>();
            // GetUninitializedObject creates an OptionsManager without running its constructor, so
            // none of the fields it would set are filled in.
            OptionsManager options = (OptionsManager)FormatterServices.GetUninitializedObject(typeof(OptionsManager));
            Project project = MockProject(@"C:\src\App.csproj").Object;
            ProjectItem projectItem = MockProjectItem(project, @"C:\src\Program.cs");

            ObservableCollection<GlobalHistoryItem> items = new ObservableCollection<GlobalHistoryItem>
            {
                new GlobalHistoryItem("Main", "App.Program.Main", @"C:\src\App.csproj", @"C:\src\Program.cs") { IsPinned = true },
                new GlobalHistoryItem("Other", "App.Other.Run", @"C:\src\App.csproj", @"C:\src\Other.cs")
            };
            // The history holds a pinned item from Program.cs and an unpinned one from Other.cs,
            // both in the same project.
            new DataAccessor(repository, ref items, options).GlobalHistoryToDataStore(projectItem);

            ObservableCollection<GlobalHistoryItem> restored = new ObservableCollection<GlobalHistoryItem>();
            new DataAccessor(repository, ref restored, options).DataStoreToGlobalHistory(projectItem);

            // Exactly one item comes back, the pinned Main entry; Other is not restored.
            GlobalHistoryItem item = Assert.Single(restored);
            Assert.Equal("App.Program.Main", item.ItemPath);
            Assert.True(item.IsPinned);
        }
    }
}
