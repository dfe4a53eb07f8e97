// Stand-in for the MAPI wrapper MAPIdotnet: the device's message stores as folders on disk.
// A folder MessageStores beside the running program holds one subfolder a store, named as the
// store; a store's folder is its root folder, whose parent is itself; subfolders are folders,
// "Deleted Items" is the trash; each file is a message, its last-write time its delivery time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MAPIdotnet
{
    public enum TableSortOrder
    {
        Ascending,
        Descending
    }

    public interface IMAPIMsgStore
    {
        string DisplayName { get; }
        IMAPIFolderID RootFolder { get; }
        IMAPIFolderID TrashFolder { get; }
    }

    public interface IMAPIFolderID
    {
        IMAPIFolder OpenFolder();
    }

    public interface IMAPIFolder
    {
        IMAPIFolderID FolderID { get; }
        IMAPIFolderID ParentFolder { get; }
        int NumSubItems { get; }
        IMAPIFolder CreateFolder(string name, bool openIfExists);
        void EmptyFolder();
        void DeleteFolder(IMAPIFolderID folderID, bool deleteMessages, bool deleteSubFolders);
        void SortMessagesByDeliveryTime(TableSortOrder order);
        IMAPIMessage[] GetNextMessages(int count);
        void CopyMessages(IMAPIMessageID[] messageIDs, IMAPIFolder destinationFolder, bool move);
    }

    public interface IMAPIMessageID
    {
    }

    public interface IMAPIMessage
    {
        IMAPIMessageID MessageID { get; }
    }

    public class MAPI
    {
        public IMAPIMsgStore[] MessageStores
        {
            get
            {
                string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MessageStores");
                return Directory.CreateDirectory(root).GetDirectories()
                    .Select(store => (IMAPIMsgStore)new DiskStore(store.FullName)).ToArray();
            }
        }
    }

    internal class DiskStore : IMAPIMsgStore
    {
        private readonly string path;

        internal DiskStore(string path)
        {
            this.path = path;
        }

        public string DisplayName
        {
            get { return Path.GetFileName(path); }
        }

        public IMAPIFolderID RootFolder
        {
            get { return new DiskFolder(path, path); }
        }

        public IMAPIFolderID TrashFolder
        {
            get { return new DiskFolder(Directory.CreateDirectory(Path.Combine(path, "Deleted Items")).FullName, path); }
        }
    }

    /// <summary>
    /// A folder on disk, which is also its own ID.
    /// </summary>
    internal class DiskFolder : IMAPIFolder, IMAPIFolderID
    {
        private readonly string path;
        private readonly string storePath;
        private List<string> sorted = new List<string>();
        private int next;

        internal DiskFolder(string path, string storePath)
        {
            this.path = path;
            this.storePath = storePath;
        }

        public IMAPIFolder OpenFolder()
        {
            return this;
        }

        public IMAPIFolderID FolderID
        {
            get { return this; }
        }

        public IMAPIFolderID ParentFolder
        {
            get { return path == storePath ? this : new DiskFolder(Path.GetDirectoryName(path), storePath); }
        }

        public int NumSubItems
        {
            get { return Directory.GetFiles(path).Length; }
        }

        public IMAPIFolder CreateFolder(string name, bool openIfExists)
        {
            string folder = Path.Combine(path, name);
            if (Directory.Exists(folder) && !openIfExists)
            {
                throw new IOException("The folder " + name + " exists already.");
            }
            return new DiskFolder(Directory.CreateDirectory(folder).FullName, storePath);
        }

        public void EmptyFolder()
        {
            foreach (string file in Directory.GetFiles(path))
            {
                File.Delete(file);
            }
            foreach (string folder in Directory.GetDirectories(path))
            {
                Directory.Delete(folder, true);
            }
        }

        public void DeleteFolder(IMAPIFolderID folderID, bool deleteMessages, bool deleteSubFolders)
        {
            Directory.Delete(((DiskFolder)folderID).path, true);
        }

        public void SortMessagesByDeliveryTime(TableSortOrder order)
        {
            sorted = Directory.GetFiles(path).OrderBy(File.GetLastWriteTimeUtc).ToList();
            if (order == TableSortOrder.Descending)
            {
                sorted.Reverse();
            }
            next = 0;
        }

        public IMAPIMessage[] GetNextMessages(int count)
        {
            IMAPIMessage[] messages = sorted.Skip(next).Take(count).Select(file => (IMAPIMessage)new DiskMessage(file)).ToArray();
            next += messages.Length;
            return messages;
        }

        public void CopyMessages(IMAPIMessageID[] messageIDs, IMAPIFolder destinationFolder, bool move)
        {
            foreach (DiskMessage message in messageIDs)
            {
                string destination = Path.Combine(((DiskFolder)destinationFolder).path, Path.GetFileName(message.Path));
                if (move)
                {
                    File.Move(message.Path, destination);
                }
                else
                {
                    File.Copy(message.Path, destination);
                }
            }
        }
    }

    /// <summary>
    /// A message file, which is also its own ID.
    /// </summary>
    internal class DiskMessage : IMAPIMessage, IMAPIMessageID
    {
        internal readonly string Path;

        internal DiskMessage(string path)
        {
            Path = path;
        }

        public IMAPIMessageID MessageID
        {
            get { return this; }
        }
    }
}
