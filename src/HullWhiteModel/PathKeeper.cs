using System.IO;

namespace HullWhiteModel
{
    /// <summary>
    /// Keeps one folder path in a small text file in the working folder, so it is remembered from
    /// one start of the program to the next.
    /// </summary>
    class PathKeeper
    {
        private string filename;

        public PathKeeper(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Null while nothing has been stored.
        /// </summary>
        public string LoadPath()
        {
            if (!File.Exists(filename))
            {
                return null;
            }
            return File.ReadAllText(filename);
        }

        public void SavePath(string path)
        {
            File.WriteAllText(filename, path);
        }
    }
}
