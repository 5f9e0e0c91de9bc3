using System;
using System.Collections.Generic;
using EnvDTE;

namespace SyvoRix.VELSAZA.Common
{
    #region IProjectData
    /// <summary>
    /// A per-project data store kept by a ProjectRepository.
    /// </summary>
    public interface IProjectData
    {
        void Initialize(Project project);

        void ValidateAtLoad();

        void Walk();
    }
    #endregion

    #region ProjectRepository
    /// <summary>
    /// Keeps one data store per project (keyed by the project's full name) for the Visual Studio session.
    /// </summary>
    internal class ProjectRepository<T> where T : class, IProjectData, new()
    {
        /// <summary>
        /// Names are compared ignoring case, so full names that differ only in letter case share
        /// one store.
        /// </summary>
        private readonly Dictionary<string, T> _stores = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// All stores held, as a copy taken under the lock.
        /// </summary>
        public IEnumerable<T> ProjectDataStores
        {
            // Returning a copy lets callers such as WalkAll iterate without holding the lock while
            // other threads add stores.
            get { lock (_stores) { return new List<T>(_stores.Values); } }
        }

        /// <summary>
        /// Returns the store of the given project, creating and initializing it when first asked for.
        /// </summary>
        /// <param name="project"></param>
        /// <returns>null for a null project or one without a readable full name</returns>
        //=========================================================================================
        public T GetProjectData(Project project)
        //=========================================================================================
        {
            try
            {
                if (project == null)
                {
                    return null;
                }

                string fullName = project.FullName;
                if (string.IsNullOrEmpty(fullName))
                {
                    return null;
                }

                lock (_stores)
                {
                    T projectData;
                    if (!_stores.TryGetValue(fullName, out projectData))
                    {
                        projectData = new T();
                        // Initialize runs inside the lock, so each name gets exactly one store. If
                        // Initialize throws, nothing is added and the next request for that name
                        // tries again.
                        projectData.Initialize(project);
                        _stores.Add(fullName, projectData);
                    }
                    return projectData;
                }
            }
            catch (Exception e)
            {
                // Any failure, including reading FullName, is logged and returned as null, the
                // same result as having no store.
                Xout.LogExc(e);
                return null;
            }
        }

        //=========================================================================================
        public void WalkAll()
        //=========================================================================================
        {
            foreach (T projectData in ProjectDataStores)
            {
                projectData.Walk();
            }
        }
    }
    #endregion
}
