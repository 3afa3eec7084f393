// Stand-in for XNA 3.1's storage device (Microsoft.Xna.Framework.Storage), which MonoGame lacks:
// one always-connected device whose containers are folders under the user's home,
// ~/SavedGames/<title name>.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SavedGames", titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path { get; private set; }

        internal StorageContainer(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public void Dispose()
        {
        }
    }
}
