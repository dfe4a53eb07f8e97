using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32;
using SapScheduler;

namespace SMSRulez
{
    public class Rules : Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.TextBox passwordBox;
        private System.Windows.Forms.TextBox countBox;
        private System.Windows.Forms.Button passwordButton;
        private System.Windows.Forms.Button showButton;
        private System.Windows.Forms.Button hideButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.DateTimePicker timePicker;
        private System.Windows.Forms.Button scheduleButton;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.CheckBox notifyHideBox;
        private System.Windows.Forms.Label statusLabel;
        /// <summary>
        /// This is the settings key under HKEY_CURRENT_USER, created if missing. notifyHide is kept
        /// there as "1" or "0".
        /// </summary>
        RegistryKey regDef = Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("SmsRule");
        string notifyPath = Path.Combine(HiddenFolderClass.location, "Notify.exe");
        DB db = new DB(HiddenFolderClass.location);
        DataTable table;

        public Rules(string[] args)
        {
            InitializeComponent();
            // CheckPassword reads this table, and nothing else creates it.
            db.SetConnection("CREATE TABLE IF NOT EXISTS Password (password TEXT)", DB.sqlAction.Create, out table);
            // A missing value reads as "0", so the box starts unchecked; any other stored value
            // checks it.
            notifyHideBox.Checked = !regDef.GetValue("notifyHide", "0").ToString().Equals("0");
        }

        private void passwordButton_Click(object sender, EventArgs e)
        {
            // A stored password is never replaced; it is trimmed as CheckPassword compares it.
            db.SetConnection("INSERT INTO Password (password) SELECT @password WHERE NOT EXISTS (SELECT 1 FROM Password)",
                DB.sqlAction.Insert, out table, new SQLiteParameter("@password", passwordBox.Text.Trim()));
        }

        private void showButton_Click(object sender, EventArgs e)
        {
            // An empty box means all hidden messages. Text that is not a whole number makes
            // Int32.Parse throw.
            int count = countBox.Text.Trim().Length == 0 ? Int32.MaxValue : Int32.Parse(countBox.Text);
            // A wrong password moves nothing and shows nothing.
            new HiddenFolderClass(passwordBox.Text).MoveMessagesFromHiddenFolderToPrivateFolder(count);
        }

        private void hideButton_Click(object sender, EventArgs e)
        {
            new HiddenFolderClass().HideMessageFromPrivateFolder();
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            // This runs even with a wrong password, and then PRIVATE and the trash are still
            // emptied.
            new HiddenFolderClass(passwordBox.Text).DeleteAllPrivateMessages();
        }

        private void scheduleButton_Click(object sender, EventArgs e)
        {
            statusLabel.Text = "Scheduled: " + new Scheduler(timePicker.Value, notifyPath, string.Empty).success;
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            statusLabel.Text = "Cleared: " + new Scheduler(notifyPath).success;
        }

        private void notifyHideBox_CheckedChanged(object sender, EventArgs e)
        {
            regDef.SetValue("notifyHide", notifyHideBox.Checked ? "1" : "0");
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.passwordBox = new System.Windows.Forms.TextBox();
            this.countBox = new System.Windows.Forms.TextBox();
            this.passwordButton = new System.Windows.Forms.Button();
            this.showButton = new System.Windows.Forms.Button();
            this.hideButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.timePicker = new System.Windows.Forms.DateTimePicker();
            this.scheduleButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.notifyHideBox = new System.Windows.Forms.CheckBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.passwordBox.Location = new System.Drawing.Point(8, 8);
            this.passwordBox.Name = "passwordBox";
            this.passwordBox.PasswordChar = '*';
            this.passwordBox.Size = new System.Drawing.Size(140, 24);
            this.passwordButton.Location = new System.Drawing.Point(156, 8);
            this.passwordButton.Name = "passwordButton";
            this.passwordButton.Size = new System.Drawing.Size(76, 24);
            this.passwordButton.Text = "Password";
            this.passwordButton.Click += new System.EventHandler(this.passwordButton_Click);
            this.countBox.Location = new System.Drawing.Point(8, 38);
            this.countBox.Name = "countBox";
            this.countBox.Size = new System.Drawing.Size(40, 24);
            this.showButton.Location = new System.Drawing.Point(56, 38);
            this.showButton.Name = "showButton";
            this.showButton.Size = new System.Drawing.Size(56, 24);
            this.showButton.Text = "Show";
            this.showButton.Click += new System.EventHandler(this.showButton_Click);
            this.hideButton.Location = new System.Drawing.Point(116, 38);
            this.hideButton.Name = "hideButton";
            this.hideButton.Size = new System.Drawing.Size(56, 24);
            this.hideButton.Text = "Hide";
            this.hideButton.Click += new System.EventHandler(this.hideButton_Click);
            this.deleteButton.Location = new System.Drawing.Point(176, 38);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(56, 24);
            this.deleteButton.Text = "Delete";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            this.timePicker.CustomFormat = "yyyy-MM-dd HH:mm";
            this.timePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.timePicker.Location = new System.Drawing.Point(8, 68);
            this.timePicker.Name = "timePicker";
            this.timePicker.Size = new System.Drawing.Size(224, 24);
            this.scheduleButton.Location = new System.Drawing.Point(8, 98);
            this.scheduleButton.Name = "scheduleButton";
            this.scheduleButton.Size = new System.Drawing.Size(108, 24);
            this.scheduleButton.Text = "Schedule";
            this.scheduleButton.Click += new System.EventHandler(this.scheduleButton_Click);
            this.clearButton.Location = new System.Drawing.Point(124, 98);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(108, 24);
            this.clearButton.Text = "Clear";
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            this.notifyHideBox.Location = new System.Drawing.Point(8, 128);
            this.notifyHideBox.Name = "notifyHideBox";
            this.notifyHideBox.Size = new System.Drawing.Size(224, 24);
            this.notifyHideBox.Text = "Notify hidden messages";
            this.notifyHideBox.CheckedChanged += new System.EventHandler(this.notifyHideBox_CheckedChanged);
            this.statusLabel.Location = new System.Drawing.Point(8, 158);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(224, 24);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.passwordBox);
            this.Controls.Add(this.passwordButton);
            this.Controls.Add(this.countBox);
            this.Controls.Add(this.showButton);
            this.Controls.Add(this.hideButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.timePicker);
            this.Controls.Add(this.scheduleButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.notifyHideBox);
            this.Controls.Add(this.statusLabel);
            this.Menu = this.mainMenu1;
            this.Name = "Rules";
            this.Text = "SMS Rulez";
            this.ResumeLayout(false);
        }
    }
}
