/*
 * Shows a Windows CE notification bubble with counts of SMS messages that were moved, copied and,
 * if enabled, hidden, read from the SmsFiltered registry key. Main runs a zero-size, disabled,
 * hidden form whose constructor builds the bubble, and the form keeps the message loop alive while
 * the bubble is up. Pressing Refresh disposes the bubble and rebuilds it from freshly read counts.
 * Pressing Close sets the three counts back to "0", flushes the key, disposes the bubble and
 * closes the form, so Application.Run returns and the program ends.
 */
using System;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace SMSRulez
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Cursor.Current = Cursors.Default;
            // Application.Run returns once this form closes, which ends the program.
            Application.Run(new Notify(args));
        }
    }

    
    public class Notify : Form
    {
        [DllImport("coredll.dll")]
        public extern static IntPtr SetCursor(IntPtr hCursor);
        /// <summary>
        /// Replaced by a new instance on every refresh, and each instance gets its own
        /// ResponseSubmitted subscription.
        /// </summary>
        private Notification filterNotification;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        /// <summary>
        /// The counts are kept as strings because they are pasted straight into the bubble's HTML.
        /// </summary>
        string txt = string.Empty;
        string countDelete = "0";
        string countMove = "0";
        string countCopy = "0";
        /// <summary>
        /// CreateSubKey creates any missing key along the path, so reads on a first run find an
        /// empty key and fall back to their "0" defaults instead of failing.
        /// </summary>
        Microsoft.Win32.RegistryKey reg = Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("SmsRule").CreateSubKey("SmsFiltered");
        Microsoft.Win32.RegistryKey regDef = Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("SmsRule");
        string countHide = "0";
        public Notify(string[] args)
        {
            try
            {
                // A zero handle clears the cursor, so no cursor shows while the app starts; any
                // exception from the native call is ignored.
                SetCursor(IntPtr.Zero);
            }
            catch { }
            InitializeComponent();
            this.Hide();
            ShowNotification();
        }

        private void ShowNotification()
        {
            try
            {
                SetCursor(IntPtr.Zero);
            }
            catch { }
            CreateNotification();
        }

        private void CreateNotification()
        {
            // The counts are read before the text is built, so every rebuild shows the latest
            // registry values.
            GetFilters();
            
            object notifySetting = regDef.GetValue("notifyHide", "0");
            // Any stored value other than "0" adds the hidden count; a missing value counts as "0".
            if (!notifySetting.ToString().Equals("0"))
            {
                // For example, Moved 3, Copied 1 and Hid 2 give "Moved: 3</br>Copied: 1</br>Hid:
                // 2".
                txt = "Moved: " + countMove + "</br>Copied: " + countCopy + "</br>Hid: " + countHide;
            }
            else
            {
                txt = "Moved: " + countMove + "</br>Copied: " + countCopy;
            }

            filterNotification = new Notification();
            filterNotification.Caption = "SMS Rule";
            filterNotification.Critical = false;
            filterNotification.Icon = global::RalraVan.Properties.Resources.Panel;
            filterNotification.InitialDuration = 60;
            // The button names "Refresh" and "Close" are the strings compared in
            // filterNotification_ResponseSubmitted, so renaming a button silently breaks its
            // action.
            filterNotification.Text = "<form><b>Rules applied, Messages-</b><br />" + txt + "</br>\r\n                                            <table border=\"0\">\r\n                                            <tr>\r\n                                            <td>\r\n                                            <input type=\"button\" name=\"Refresh\" value=\"Refresh\" style=\"width:50;height:20\"/>\r\n                                            </td>\r\n                                            <td width=120></td>\r\n                                            <td>\r\n                                            <input type=\"button\" name=\"Close\" value=\"Close\" style=\"width:50;height:20\"/>\r\n                                            </td>\r\n                                            </tr>\r\n                                            </table>\r\n                                       </form>";
            filterNotification.Visible = true;
            filterNotification.ResponseSubmitted += new ResponseSubmittedEventHandler(filterNotification_ResponseSubmitted);
        }

        void filterNotification_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
        {
            // Responses other than Close and Refresh are ignored.
            if (e.Response == "Close")
            {
                // The counts are set back to zero so that the next summary starts afresh, and
                // Flush writes them to the registry before the program exits.
                reg.SetValue("Moved", "0");
                reg.SetValue("Copied", "0");
                reg.SetValue("Hid", "0");
                reg.Flush();
                filterNotification.Dispose();
                // Mono ignores Close on a disabled form, where .NET closes it.
                Enabled = true;
                Close();
            }
            else
            {
                if (e.Response == "Refresh")
                {
                    ReInitNotification();
                }
            }
        }

        private void filterNotification_BalloonChanged(object sender, BalloonChangedEventArgs e)
        {
            if (!e.Visible)
            {
                filterNotification.Text = "<form><b>Rules applied, Messages-</b><br />" + txt + "</br>\r\n                                            <div align=\"right\"><input type=\"button\" name=\"Close\" value=\"Close\" style=\"width:50;height:20\"/></div>\r\n                                        </form>";
                ReInitNotification();
            }
        }

        private void ReInitNotification()
        {
            // Disposing first removes the old bubble, so only one is on screen after
            // CreateNotification shows the new one.
            filterNotification.Dispose();
            CreateNotification();
        }

        private void GetFilters()
        {
            // Mono's registry keeps a key's values as they were when it was opened, so the key is
            // opened afresh to read counts that another program wrote since.
            reg.Close();
            reg = Registry.CurrentUser.CreateSubKey(@"Software\SmsRule\SmsFiltered");
            try
            {
                // If a read throws partway, the values read before it are kept and the rest keep
                // their previous strings.
                countMove = reg.GetValue("Moved", "0").ToString();
                countCopy = reg.GetValue("Copied", "0").ToString();
                countHide = reg.GetValue("Hid", "0").ToString();
            }
            catch { }
        }

        private void filterNotification_LeftSoftKeyClick(object sender, EventArgs e)
        {
            // Resets the counts and ends the program in the same way as the Close button, except
            // that the form is not re-enabled first.
            reg.SetValue("Moved", "0");
            reg.SetValue("Copied", "0");
            reg.SetValue("Hid", "0");
            reg.Flush();
            filterNotification.Dispose();
            Close();
        }

        private void filterNotification_RightSoftKeyClick(object sender, EventArgs e)
        {
            // Hides the bubble only; the counts, the form and the message loop stay as they are.
            filterNotification.Visible = false;
        }

        private void Notify_Closed(object sender, EventArgs e)
        {
            this.Dispose(true);
        }

        private void Notify_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The check covers a close that happens before CreateNotification assigned the field.
            if (filterNotification != null)
            {
                filterNotification.Dispose();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never sets components, so in practice only the base disposal
            // runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A disabled, borderless form with a 0×0 client size and no control box gives the user no
        /// window to see or press, so the bubble is the only interface.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.ControlBox = false;
            this.Enabled = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "Notify";
            this.Text = "Notify";
            this.Closed += new System.EventHandler(this.Notify_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Notify_Closing);
            this.ResumeLayout(false);
        }
    }
}
