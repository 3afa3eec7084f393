// Stand-in for XNA 3.1's storage device (Microsoft.Xna.Framework.Storage), which MonoGame lacks:
// one always-connected device whose containers are folders under the user's home,
// ~/SavedGames/<title name>. As on the device, a container that is open cannot be opened again
// until it is disposed.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal static readonly HashSet<string> open = new HashSet<string>();

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            string path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SavedGames", titleName);
            if (!open.Add(path))
            {
                throw new InvalidOperationException("The container " + titleName + " is already open.");
            }
            return new StorageContainer(path);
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
            StorageDevice.open.Remove(Path);
        }
    }
}
