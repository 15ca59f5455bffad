/*
 * Holds one listed entry's full path, whether it is a folder, and its display name. The shorter
 * constructors chain down: one argument means a file, and the name defaults to the last part of
 * the path.
 */
using System.IO;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// A folder or file listed by CustomFileDialog.
    /// </summary>
    public class FileItem
    {
        public FileItem(string path)
            : this(path, false)
        {
        }

        /// <summary>
        /// For a path that ends in a separator, Path.GetFileName gives an empty name.
        /// </summary>
        public FileItem(string path, bool isDir)
            : this(path, isDir, Path.GetFileName(path))
        {
        }

        public FileItem(string path, bool isDir, string name)
        {
            this.PathName = path;
            this.IsDir = isDir;
            this.Name = name;
        }

        public string Name { get; private set; }
        public string PathName { get; private set; }
        public bool IsDir { get; private set; }
    }
}
