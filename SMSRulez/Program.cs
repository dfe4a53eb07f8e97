/*
 * Starts the app by running a Rules form, given the command-line arguments, as its main message
 * loop.
 */
using System;
using System.Windows.Forms;

using System.Data.SQLite;

using Microsoft.WindowsMobile;
using Microsoft.WindowsMobile.PocketOutlook;

namespace SMSRulez
{
	static class Program
	{
		[MTAThread]
		static void Main(string[] args)
		{
			Application.Run(new Rules(args));
		}
	}
}
