// Stand-in for the device's Pocket Outlook (Microsoft.WindowsMobile.PocketOutlook): only the SMS
// account's name, which HiddenFolderClass matches against the message stores.
namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class OutlookSession
    {
        public SmsAccount SmsAccount
        {
            get { return new SmsAccount(); }
        }
    }

    public class SmsAccount
    {
        public string Name
        {
            get { return "SMS"; }
        }
    }
}
