/*
 * Collects directory paths without duplicates by lowercasing each one and dropping a trailing
 * backslash, so "C:\Office\" and "c:\office" are stored once; null paths are ignored.
 */
namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A uniqued list of paths.
    /// </summary>
    internal class PathCollection : IEnumerable<string>
    {
        private readonly HashSet<string> paths = new HashSet<string>();

        /// <summary>
        /// Adds a path to the collection in a normalized fashion.
        /// </summary>
        /// <param name="path">the path.</param>
        public void AddPath(string path)
        {
            if (path != null)
            {
                string normalizedPath;
                if (path.EndsWith("\\"))
                {
                    // Only one trailing backslash is removed, so "C:\A\\" is stored as "c:\a\".
                    normalizedPath = path.ToLower().Substring(0, path.Length - 1);
                }
                else
                {
                    normalizedPath = path.ToLower();
                }

                if (!this.paths.Contains(normalizedPath))
                {
                    this.paths.Add(normalizedPath);
                }
            }
        }

        /// <inheritdoc/>
        public IEnumerator<string> GetEnumerator()
        {
            // Enumeration follows HashSet order, which need not match insertion order, so callers
            // that stop at the first existing file may not be checking the paths in the order they
            // added them.
            return this.paths.GetEnumerator();
        }

        /// <inheritdoc/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
