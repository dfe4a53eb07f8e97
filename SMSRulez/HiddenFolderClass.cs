using System;
using Microsoft.WindowsMobile.PocketOutlook;
using MAPIdotnet;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;

namespace SMSRulez
{
    /// <summary>
    /// Moves SMS messages between a PRIVATE folder under the SMS store's root and a "secret"
    /// folder. Moves out of "secret" need a password that matches a row of the Password table in
    /// Rules.db.
    /// </summary>
    public class HiddenFolderClass
    {
        private OutlookSession myOutlook = new OutlookSession();
        private MAPI mapi;
        private IMAPIMsgStore[] stores;
        private IMAPIFolder restorationFolder;
        private SmsAccount SMS;
        private string smsName = string.Empty;
        private const string hiddenFolderName = "secret";
        DataTable tableRule;
        bool passwordCheck;
        DB db;
        /// <summary>
        /// This is the folder of the running assembly, where Rules.db and Notify.exe are looked
        /// for.
        /// </summary>
        internal static string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public HiddenFolderClass(string password)
        {
            tableRule = new DataTable();

            // db must be set before CheckPassword runs, because CheckPassword queries it.
            db = new DB(location);
            
            // The password is checked once, here. A wrong one makes the password-gated moves do
            // nothing, with no error.
            passwordCheck = CheckPassword(password);

            mapi = new MAPI();
            stores = mapi.MessageStores;

            SMS = myOutlook.SmsAccount;
            smsName = SMS.Name.Trim().ToUpper();
        }

        public HiddenFolderClass()
        {
            // Without a password only HideMessageFromPrivateFolder does anything. db stays null
            // here, and CheckPassword is called only from the other constructor.
            passwordCheck = false;

            mapi = new MAPI();
            stores = mapi.MessageStores;

            SMS = myOutlook.SmsAccount;
            smsName = SMS.Name.Trim().ToUpper();
        }

        /// <summary>
        /// Returns the store whose display name equals the SMS account's name, ignoring case, or
        /// null when none does.
        /// </summary>
        private IMAPIMsgStore ReturnSMSStore()
        {
            int n = stores.Length;

            for (int i = 0; i < n; i++)
            {
                IMAPIMsgStore store = stores[i];

                store.RootFolder.OpenFolder().ParentFolder.OpenFolder();
                if (string.Compare(store.DisplayName.ToUpper(), smsName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return store;
                }
            }
            return null;
        }

        /// <summary>
        /// метод для создания скрывающей-сообщения папки
        /// к примеру message.RootFolder.OpenFolder().ParentFolder.OpenFolder().CreateFolder("secretname", true);
        /// </summary>
        /// <returns></returns>
        public IMAPIFolder CreateHiddenFolder()
        {
            // openIfExists is true, so every call gives the same "secret" folder. The result is
            // null when no SMS store is found.
            IMAPIFolder folder = null;
            IMAPIMsgStore sms = ReturnSMSStore();

            if (sms != null)
            {
                // The hidden folder goes under the root folder's parent, while PRIVATE is made
                // directly under the root.
                IMAPIFolder subFolder = sms.RootFolder.OpenFolder().ParentFolder.OpenFolder();
                //
                // Create a new folder in the message store.
                //
                folder = subFolder.CreateFolder(hiddenFolderName, true);
            }
            return folder;
        }

        private void OpenOrCreatePrivateFolder()
        {
            // The SMS store must exist: ReturnSMSStore gives null otherwise, and the result is
            // used unchecked.
            IMAPIMsgStore sms = ReturnSMSStore();
            IMAPIFolder folder = sms.RootFolder.OpenFolder();

            restorationFolder = folder.CreateFolder("PRIVATE", true);
        }

        private void DeletePrivateFolder()
        {
            // This sets restorationFolder even when PRIVATE does not exist yet, so it can then be
            // emptied and deleted.
            OpenOrCreatePrivateFolder();

            restorationFolder.EmptyFolder();
            restorationFolder.DeleteFolder(restorationFolder.FolderID,true,true);


            // The store's whole trash is emptied too, not only what came from PRIVATE.
            IMAPIMsgStore sms = ReturnSMSStore();
            IMAPIFolder trash = sms.TrashFolder.OpenFolder();
            trash.EmptyFolder();
        }

        public void MoveMessagesFromHiddenFolderToPrivateFolder()
        {
            if (passwordCheck)
            {
                OpenOrCreatePrivateFolder();

                IMAPIFolder hiddenFolder = CreateHiddenFolder();

                MoveMessages(hiddenFolder, restorationFolder);
            }
        }

        public void HideMessageFromPrivateFolder()
        {
            // No password is needed to hide. Messages are moved before PRIVATE is deleted; the
            // other order would delete them.
            OpenOrCreatePrivateFolder();

            IMAPIFolder hiddenFolder = CreateHiddenFolder();

            MoveMessages(restorationFolder, hiddenFolder);

            DeletePrivateFolder();
        }

        public void DeleteAllPrivateMessages()
        {
            // With a wrong password nothing is moved back, yet PRIVATE and the trash are still
            // emptied, and the hidden messages stay in "secret".
            MoveMessagesFromHiddenFolderToPrivateFolder();
            DeletePrivateFolder();
        }

        /// <summary>
        /// возвращает сообщения в обратном порядке
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <returns></returns>
        public IMAPIMessageID[] GetMessagesFromFolders(IMAPIFolder sourceFolder)
        {
            // Sorting also restarts the read cursor at the newest message, so the result is newest
            // first.
            sourceFolder.SortMessagesByDeliveryTime(TableSortOrder.Descending);

            List<IMAPIMessage> messageList = new List<IMAPIMessage>();

            // NumSubItems is read on each pass. When GetNextMessages returns no message,
            // GetValue(0) throws and that pass adds nothing.
            for (int i = 0; i < sourceFolder.NumSubItems; i++)
            {
                try
                {
                    messageList.Add((IMAPIMessage)sourceFolder.GetNextMessages(1).GetValue(0));
                }
                catch (Exception)
                {
                    //in case if there already no smt to recieve
                }
            }

            List<IMAPIMessageID> messageIdList = new List<IMAPIMessageID>();

            int n = messageList.Count;

            for (int i = 0; i < n; i++)
            {
                IMAPIMessage messageFromSource = messageList[i];
                messageIdList.Add(messageFromSource.MessageID);
            }

            return messageIdList.ToArray();
        }

        private void MoveMessages(IMAPIFolder sourceFolder, IMAPIFolder destinationFolder)
        {
            IMAPIMessageID[] messageID = GetMessagesFromFolders(sourceFolder);

            List<IMAPIMessageID> messageIdList = new List<IMAPIMessageID>();

            foreach (IMAPIMessageID id in messageID)
            {
                messageIdList.Clear();
                messageIdList.Add(id);
                // One message goes per call, with move set, so each one leaves the source folder.
                sourceFolder.CopyMessages(messageIdList.ToArray(), destinationFolder, true);
            }
        }

        private void MoveMessages(IMAPIFolder sourceFolder, IMAPIFolder destinationFolder, int messageCount)
        {
            // At most messageCount of the newest messages are moved.
            IMAPIMessageID[] messageID = GetMessagesFromFolders(sourceFolder,messageCount);
      
            List<IMAPIMessageID> messageIdList = new List<IMAPIMessageID>();

            foreach (IMAPIMessageID id in messageID)
            {
                messageIdList.Clear();
                messageIdList.Add(id);
                sourceFolder.CopyMessages(messageIdList.ToArray(), destinationFolder, true);
            }
        }

        public void MoveMessagesFromHiddenFolderToPrivateFolder(int messageCount)
        {
            if (passwordCheck)
            {
                OpenOrCreatePrivateFolder();

                IMAPIFolder hiddenFolder = CreateHiddenFolder();

                MoveMessages(hiddenFolder, restorationFolder, messageCount);
            }
        }

        /// <summary>
        /// возвращает сообщения в обратном порядке
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <returns></returns>
        public IMAPIMessageID[] GetMessagesFromFolders(IMAPIFolder sourceFolder,int messageCount)
        {
            List<IMAPIMessage> messageList = new List<IMAPIMessage>();

            sourceFolder.SortMessagesByDeliveryTime(TableSortOrder.Descending);
            // Int32.MaxValue means every message, which is what Rules passes for an empty count
            // box. Any other value reads that many: 2 of 5 gives the two newest, 7 of 5 gives all
            // five, and 0 or less gives none.
            if (messageCount == Int32.MaxValue)
            {
                for (int i = 0; i < sourceFolder.NumSubItems; i++)
                {
                    try
                    {
                        messageList.Add((IMAPIMessage)sourceFolder.GetNextMessages(1).GetValue(0));
                    }
                    catch (Exception)
                    {
                        //in case if there already no smt to recieve
                    }
                }
            }
            else
            {
                for (int i = 0; i < messageCount; i++)
                {
                    try
                    {
                        messageList.Add((IMAPIMessage)sourceFolder.GetNextMessages(1).GetValue(0));
                    }
                    catch
                    {
                        //in case if there already no smt to recieve
                    }
                }
            }

            List<IMAPIMessageID> messageIdList = new List<IMAPIMessageID>();

            int n = messageList.Count;

            for (int i = 0; i < n; i++)
            {
                IMAPIMessage messageFromSource = messageList[i];
                messageIdList.Add(messageFromSource.MessageID);
            }

            return messageIdList.ToArray();
        }

        private bool CheckPassword(string password)
        {
            string commandString = @"SELECT * FROM Password WHERE password = @password";

            // The password is trimmed, as Rules trims it when storing. On an SQLiteException the
            // table stays empty, so the check fails.
            db.SetConnection(commandString, DB.sqlAction.Select, out tableRule, new SQLiteParameter("@password", password.Trim()));
            if (tableRule.Rows.Count < 1)
            {
                return false;
            }
            return true;
        }
    }

    internal sealed class DB
    {
        internal string connectionString = string.Empty;
        
        public DB(string location)
        {
            // Rules.db is expected in the given folder, joined to it with a backslash.
            connectionString = @"Data Source = " + location + @"\Rules.db;";
        }

        public bool SetConnection(string command, sqlAction action, out DataTable tableRule)
        {
            return SetConnection(command, action, out tableRule, new SQLiteParameter[0]);
        }

        public bool SetConnection(string command, sqlAction action, out DataTable tableRule, params SQLiteParameter[] parameters)
        {
            // The out table is always a fresh one, so a failed command leaves it empty.
            tableRule = new DataTable();
            
            tableRule.Clear();

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter())
                {
                    using (SQLiteCommand commandDB = new SQLiteCommand())
                    {
                        try
                        {
                            commandDB.Connection = connection;
                            commandDB.CommandText = command;
                            // null parameters are allowed and add none.
                            if (parameters != null)
                            {
                                commandDB.Parameters.AddRange(parameters);
                            }
                            commandDB.Connection.Open();

                            switch (action)
                            {
                                case sqlAction.Select:
                                    adapter.SelectCommand = commandDB;
                                    adapter.Fill(tableRule);
                                    break;
                                case sqlAction.Delete:
                                    adapter.DeleteCommand = commandDB;
                                    break;
                                case sqlAction.Insert:
                                    adapter.InsertCommand = commandDB;
                                    break;
                                case sqlAction.Update:
                                    adapter.UpdateCommand = commandDB;
                                    break;
                                case sqlAction.Create:

                                    break;
                            }

                            // Insert, Delete, Update and Create statements run only here;
                            // assigning the adapter's commands does not run them.
                            commandDB.ExecuteNonQuery();

                            return true;
                        }
                        catch (SQLiteException)
                        {
                            // Only SQLite errors turn into false; any other exception reaches the
                            // caller. The connection is closed in either case.
                            return false;
                        }
                        finally
                        {
                            commandDB.Connection.Close();
                        }
                    }
                }
            }
        }

        public enum sqlAction
        {
            Insert,
            Update,
            Delete,
            Select,
            Create
        }
    }

    internal static class Win32
    {
        public const int HWND_BROADCAST = 0xFFFF;
        public const int WM_WININICHANGE = 0x001A;

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        public static extern int SendMessage(System.IntPtr hWnd, uint msg, int wParam, int lParam);

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        public extern static int RegFlushKey(System.IntPtr hKey);

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        public static extern System.IntPtr SetCursor(System.IntPtr hCursor);
    }
}
