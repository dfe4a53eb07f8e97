using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using SMSRulez;
using Xunit;

public class NotifyTests
{
    /// <summary>
    /// This is the same key in which Rules keeps notifyHide.
    /// </summary>
    readonly RegistryKey settings = Registry.CurrentUser.CreateSubKey(@"Software\SmsRule");

    static Form Bubble()
    {
        // Single fails when no bubble or more than one is open, so each test closes the bubbles it
        // opens.
        return Application.OpenForms.Cast<Form>().Single(form => form.Text == "SMS Rule");
    }

    static string Shown()
    {
        return Bubble().Controls.Find("text", true)[0].Text;
    }

    // Mono marks a key dead once another key on the same path closes, as Notify's does on each read.
    static RegistryKey Counts()
    {
        return Registry.CurrentUser.CreateSubKey(@"Software\SmsRule\SmsFiltered");
    }

    static void Count(string moved, string copied, string hid)
    {
        RegistryKey counts = Counts();
        counts.SetValue("Moved", moved);
        counts.SetValue("Copied", copied);
        counts.SetValue("Hid", hid);
    }

    [Fact]
    public void ShowsTheCountsRefreshesThemAndCloseZeroesThem()
    {
        settings.SetValue("notifyHide", "1");
        Count("3", "2", "1");
        Notify notify = new Notify(new string[0]);
        notify.Show();
        Assert.Equal("Rules applied, Messages-\nMoved: 3\nCopied: 2\nHid: 1", Shown());

        Count("5", "4", "3");
        RulesTests.Click(Bubble(), "Refresh");
        Assert.Contains("Moved: 5\nCopied: 4\nHid: 3", Shown());

        RulesTests.Click(Bubble(), "Close");
        Assert.True(notify.IsDisposed);
        Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), form => form.Text == "SMS Rule");
        // Close resets all three counts to "0".
        Assert.Equal(new object[] { "0", "0", "0" }, new[] { "Moved", "Copied", "Hid" }.Select(name => Counts().GetValue(name)));
    }

    string ShownByNewNotify()
    {
        new Notify(new string[0]);
        string shown = Shown();
        RulesTests.Click(Bubble(), "Close");
        return shown;
    }

    [Fact]
    public void HidCountShowsOnlyWhileTheRulesBoxIsChecked()
    {
        Count("3", "2", "1");
        // With false there is no error when the value is already absent, which Rules reads as
        // unchecked.
        settings.DeleteValue("notifyHide", false);
        Assert.DoesNotContain("Hid", ShownByNewNotify());
        using (Rules rules = new Rules(new string[0]))
        {
            CheckBox box = (CheckBox)rules.Controls.Find("notifyHideBox", true)[0];
            Assert.False(box.Checked);
            // CheckedChanged writes notifyHide at once, so the next Notify sees it.
            box.Checked = true;
            Assert.Contains("Hid: 0", ShownByNewNotify());
            box.Checked = false;
            Assert.DoesNotContain("Hid", ShownByNewNotify());
        }
    }
}
