/*
 * Schedules a program to start at a given time through the Windows CE notification calls in
 * coredll.dll, and removes pending notifications whose stored application path matches a given
 * path. The first constructor fills a sequential trigger record, sets its Size from the marshaled
 * layout and passes it with a null user notification, keeping the returned handle. The second
 * constructor lists notification handles, reads each notification's raw bytes, decodes a UTF-16
 * string starting at byte offset 68 and clears the matching entries. The public success field
 * reports the outcome of whichever constructor ran.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SapScheduler
{
    public class Scheduler
    {
        #region Helpers
        /// <summary>
        /// Sequential layout makes the fields marshal in declaration order; the two string fields
        /// marshal as pointers to null-terminated wide strings, so the marshaled size counts
        /// pointer width, not text length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class CE_NOTIFICATION_TRIGGER
        {

            /// DWORD->unsigned int
            public uint Size;

            /// DWORD->unsigned int
            public uint Type;

            /// CENOTIFYEVENT->unsigned int
            public uint Event;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pAppName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pArgs;

            public SYSTEMTIME StartTime;

            ///_SYSTEMTIME
            public SYSTEMTIME EndTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class CE_USER_NOTIFICATION
        {

            /// DWORD->unsigned int
            private uint ActionFlags;

            /// LPWSTR->WCHAR*
            [MarshalAs(UnmanagedType.LPWStr)]
            private string pDialogTitle;

            /// LPWSTR->WCHAR*
            [MarshalAs(UnmanagedType.LPWStr)]
            private string DialogText;

            /// LPWSTR->WCHAR*
            [MarshalAs(UnmanagedType.LPWStr)]
            private string Sound;

            /// DWORD->unsigned int
            private uint MaxSound;

            /// DWORD->unsigned int
            private uint Reserved;
        }

        /// <summary>
        /// Each field is declared as short but marshaled as an unsigned 16-bit value, and the field
        /// order must stay as declared; a default instance has every field zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {

            /// WORD->unsigned short
            [MarshalAs(UnmanagedType.U2)]
            private short Year;

            /// WORD->unsigned short
            [MarshalAs(UnmanagedType.U2)]
            private short Month;

            /// WORD->unsigned short
            [MarshalAs(UnmanagedType.U2)]
            private short DayOfWeek;

            /// WORD->unsigned short
            [MarshalAs(UnmanagedType.U2)]
            private short Day;

            /// WORD->unsigned short
            [MarshalAs(UnmanagedType.U2)]
            private short Hour;

            /// WORD->unsigned short
            [MarshalAs(UnmanagedType.U2)]
            private short Minute;

            /// WORD->unsigned short
            [MarshalAs(UnmanagedType.U2)]
            private short Second;

            /// WORD->unsigned short
            [MarshalAs(UnmanagedType.U2)]
            private short Milliseconds;

            /// <summary>
            /// Copies each DateTime component, with DayOfWeek cast from the enum, where Sunday is
            /// 0; for example 14:30:15 gives Hour 14, Minute 30 and Second 15.
            /// </summary>
            internal SYSTEMTIME(DateTime dt)
            {
                this.Year = (short)dt.Year;
                this.Month = (short)dt.Month;
                this.DayOfWeek = (short)dt.DayOfWeek;
                this.Day = (short)dt.Day;
                this.Hour = (short)dt.Hour;
                this.Minute = (short)dt.Minute;
                this.Second = (short)dt.Second;
                this.Milliseconds = (short)dt.Millisecond;
            }
        }
        #endregion

        #region dll imports
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int CeSetUserNotificationEx(int hNotification, [MarshalAs(UnmanagedType.LPArray)] byte[] lpTrigger, [MarshalAs(UnmanagedType.LPArray)] byte[] lpUserNotification);

        /// <summary>
        /// The scheduling constructor uses this overload, which marshals both classes as pointers;
        /// a null userNotification is passed as a null pointer.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern IntPtr CeSetUserNotificationEx(IntPtr notification, CE_NOTIFICATION_TRIGGER notificationTrigger, CE_USER_NOTIFICATION userNotification);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CeClearUserNotification(IntPtr hNotification);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CeGetUserNotification(IntPtr hNotification, int cBufferSize, out int pcBytesNeeded, [MarshalAs(UnmanagedType.LPArray)] byte[] Buffer);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CeGetUserNotificationHandles(IntPtr[] rghNotifications, int cHandles, out int pcHandlesNeeded);
        #endregion

        #region Public Members
        /// <summary>
        /// For scheduling it is true only when a nonzero handle came back; when clearing it stays
        /// true if nothing matches and otherwise holds the result of the last clear attempted.
        /// </summary>
        public bool success = true;
        #endregion

        #region Private Members
        /// <summary>
        /// Stays zero when the clearing constructor is used or when scheduling fails.
        /// </summary>
        private IntPtr notificationHandle = IntPtr.Zero;
        #endregion

        #region Methods
        public Scheduler(DateTime scheduledTime, string appPath, string appArgs)
        {
            this.success = true;
            // A null string would marshal as a null pointer, so missing arguments are sent as an
            // empty string instead.
            if (string.IsNullOrEmpty(appArgs))
            {
                appArgs = string.Empty;
            }
            if (!string.IsNullOrEmpty(appPath))
            {
                CE_NOTIFICATION_TRIGGER trigger = new CE_NOTIFICATION_TRIGGER();

                trigger.Type = 2;
                trigger.pAppName = appPath;
                trigger.pArgs = appArgs;
                trigger.StartTime = new SYSTEMTIME(scheduledTime);
                // The end time is left as an all-zero SYSTEMTIME.
                trigger.EndTime = new SYSTEMTIME();

                // The value depends only on the marshaled layout, so the string contents do not
                // change it.
                trigger.Size = (uint)Marshal.SizeOf(trigger);

                // A null user notification means nothing is shown to the user; the handle returned
                // is kept in notificationHandle, and a zero handle means nothing was scheduled.
                this.notificationHandle = CeSetUserNotificationEx(IntPtr.Zero, trigger, null);
                this.success = this.notificationHandle != IntPtr.Zero;
            }
            else
            {
                // With no path, no native call is made and the handle stays zero.
                this.success = false;
            }
        }

        public Scheduler(string appPath)
        {
            // The handle field is not set on this path.
            ClearNotifications(appPath);
        }

        private void ClearNotifications(string appPath)
        {
            int num;
            this.success = true;
            // The first call, with a null array and zero capacity, only reports the handle count
            // in num; the second fills an array of that size. A count of zero skips the loop.
            CeGetUserNotificationHandles(null, 0, out num);
            IntPtr[] notifications = new IntPtr[num];
            CeGetUserNotificationHandles(notifications, num, out num);
            foreach (IntPtr notification in notifications)
            {
                // Same two-call pattern: first get the byte size, then read into a buffer of
                // exactly that size.
                CeGetUserNotification(notification, 0, out num, null);
                byte[] data = new byte[num];
                if (CeGetUserNotification(notification, num, out num, data))
                {
                    // For the path "A" at offset 68, the bytes 41 00 00 00 put the first zero pair
                    // at 69 and 70, so the result is 70 and the two bytes decode to "A".
                    int termIndex = TerminationIndex(data, 68);
                    string path = Encoding.Unicode.GetString(data, 68, termIndex - 68);
                    // string.Equals compares ordinally, so the case must match exactly; only the
                    // stored text is trimmed.
                    if (path.Trim().Equals(appPath))
                    {
                        success = CeClearUserNotification(notification);
                    }
                }
            }
        }

        /// <summary>
        /// Scans from start for two adjacent zero bytes and returns the index of the second; with
        /// no such pair it returns the last index.
        /// </summary>
        private int TerminationIndex(byte[] buf, int start)
        {
            for (int i = start; i < buf.Length; i++)
            {
                if (buf[i] == 0x00 && buf[i + 1] == 0x00)
                {
                    return i + 1;
                }
            }
            return buf.Length - 1;
        }
        #endregion
    }
}
