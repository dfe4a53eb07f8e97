// Stand-in for the device's notification bubble (Microsoft.WindowsCE.Forms.Notification): a plain
// small window with the caption as its title, the text with its markup removed, and a button for
// each <input type="button" name=... value=...> of the text, whose click raises ResponseSubmitted
// with that button's name.
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public delegate void ResponseSubmittedEventHandler(object sender, ResponseSubmittedEventArgs e);

    public class ResponseSubmittedEventArgs : EventArgs
    {
        public string Response { get; private set; }

        public ResponseSubmittedEventArgs(string response)
        {
            Response = response;
        }
    }

    public class BalloonChangedEventArgs : EventArgs
    {
        public bool Visible { get; set; }
    }

    public class Notification : IDisposable
    {
        private Form balloon;

        public string Caption { get; set; }
        public bool Critical { get; set; }
        public Icon Icon { get; set; }
        /// <summary>
        /// InitialDuration is ignored in this stub, so the window stays until Visible is set false.
        /// On the device the bubble hides itself after that many seconds.
        /// </summary>
        public int InitialDuration { get; set; }
        public string Text { get; set; }
        public event ResponseSubmittedEventHandler ResponseSubmitted;

        public bool Visible
        {
            get { return balloon != null; }
            set
            {
                if (value && balloon == null)
                {
                    Show();
                }
                else if (!value && balloon != null)
                {
                    balloon.Close();
                    balloon = null;
                }
            }
        }

        public void Dispose()
        {
            Visible = false;
        }

        private void Show()
        {
            string plain = Regex.Replace(Text, @"<br ?/?>|</br>", "\n");
            plain = Regex.Replace(plain, "<[^>]*>", string.Empty);
            Label text = new Label();
            text.Name = "text";
            text.Text = Regex.Replace(plain, @"\s*\n\s*", "\n").Trim();
            text.Dock = DockStyle.Fill;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 32;
            foreach (Match input in Regex.Matches(Text, "<input type=\"button\" name=\"([^\"]*)\" value=\"([^\"]*)\""))
            {
                Button button = new Button();
                button.Name = input.Groups[1].Value;
                button.Text = input.Groups[2].Value;
                button.Click += delegate
                {
                    if (ResponseSubmitted != null)
                    {
                        ResponseSubmitted(this, new ResponseSubmittedEventArgs(button.Name));
                    }
                };
                buttons.Controls.Add(button);
            }
            balloon = new Form();
            balloon.Text = Caption;
            balloon.ClientSize = new Size(240, 120);
            balloon.Controls.Add(text);
            balloon.Controls.Add(buttons);
            balloon.Show();
        }
    }
}
