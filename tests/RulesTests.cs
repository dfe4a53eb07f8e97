using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using SapScheduler;
using SMSRulez;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests : IDisposable
{
    static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string Store = Path.Combine(Dir, "MessageStores", "SMS");
    readonly Rules rules;

    public RulesTests()
    {
        if (Directory.Exists(Store)) Directory.Delete(Store, true);
        File.Delete(Path.Combine(Dir, "Rules.db"));
        rules = new Rules(new string[0]);
        rules.Show();
        Type("passwordBox", "pw");
        Click(rules, "passwordButton");
    }

    public void Dispose()
    {
        rules.Dispose();
    }

    internal static void Click(Control form, string name)
    {
        ((Button)form.Controls.Find(name, true)[0]).PerformClick();
    }

    void Type(string box, string text)
    {
        rules.Controls.Find(box, true)[0].Text = text;
    }

    static void Lay(string folder, params string[] names)
    {
        Directory.CreateDirectory(Path.Combine(Store, folder));
        for (int i = 0; i < names.Length; i++)
        {
            string file = Path.Combine(Store, folder, names[i]);
            File.WriteAllText(file, names[i]);
            File.SetLastWriteTimeUtc(file, new DateTime(2026, 1, 1).AddDays(i));
        }
    }

    static string In(string folder)
    {
        string path = Path.Combine(Store, folder);
        return Directory.Exists(path) ? string.Join(" ", Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(n => n)) : null;
    }

    [Fact]
    public void ShowMovesTheNewestHiddenMessagesOnlyForTheStoredPassword()
    {
        Lay("secret", "old", "mid", "new");
        Type("passwordBox", "other");
        Click(rules, "passwordButton");
        Click(rules, "showButton");
        Assert.Null(In("PRIVATE"));

        Type("passwordBox", " pw ");
        Type("countBox", "2");
        Click(rules, "showButton");
        Assert.Equal("mid new", In("PRIVATE"));
        Assert.Equal("old", In("secret"));

        Type("countBox", "");
        Click(rules, "showButton");
        Assert.Equal("mid new old", In("PRIVATE"));
    }

    [Fact]
    public void HideMovesPrivateMessagesBackAndLeavesNoTrace()
    {
        Lay("PRIVATE", "a", "b");
        Lay("Deleted Items", "c");
        Type("passwordBox", "");
        Click(rules, "hideButton");
        Assert.Equal("a b", In("secret"));
        Assert.Null(In("PRIVATE"));
        Assert.Equal("", In("Deleted Items"));
    }

    [Fact]
    public void DeleteWithThePasswordLeavesNoHiddenOrPrivateMessage()
    {
        Lay("secret", "a", "b");
        Lay("PRIVATE", "c");
        Click(rules, "deleteButton");
        Assert.Equal("", In("secret"));
        Assert.Null(In("PRIVATE"));
    }

    [DllImport("coredll.dll")]
    static extern bool CeGetUserNotificationHandles(IntPtr[] handles, int count, out int needed);

    [DllImport("coredll.dll")]
    static extern bool CeGetUserNotification(IntPtr handle, int size, out int needed, byte[] buffer);

    static string[] Scheduled()
    {
        int n;
        CeGetUserNotificationHandles(null, 0, out n);
        IntPtr[] handles = new IntPtr[n];
        CeGetUserNotificationHandles(handles, n, out n);
        return handles.Select(handle =>
        {
            int size;
            CeGetUserNotification(handle, 0, out size, null);
            byte[] buffer = new byte[size];
            CeGetUserNotification(handle, size, out size, buffer);
            return Encoding.Unicode.GetString(buffer, 68, size - 68).Split('\0')[0];
        }).ToArray();
    }

    [Fact]
    public void ClearRemovesOnlyTheRunsOfNotify()
    {
        string notify = Path.Combine(Dir, "Notify.exe");
        string other = Path.Combine(Dir, "Other.exe");
        Label status = (Label)rules.Controls.Find("statusLabel", true)[0];
        Click(rules, "scheduleButton");
        Click(rules, "scheduleButton");
        Assert.Equal("Scheduled: True", status.Text);
        Assert.True(new Scheduler(DateTime.Now.AddHours(1), other, null).success);
        Assert.Equal(2, Scheduled().Count(path => path == notify));

        Click(rules, "clearButton");
        Assert.Equal("Cleared: True", status.Text);
        Assert.DoesNotContain(notify, Scheduled());
        Assert.Contains(other, Scheduled());

        Assert.False(new Scheduler(DateTime.Now, "", "").success);
    }
}
