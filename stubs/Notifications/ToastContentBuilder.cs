// Stand-in for the Microsoft.Toolkit.Uwp.Notifications package: the served 7.1.3 needs Windows SDK
// contracts that are not served here, and there is no Windows notification centre. Only the members
// the tray calls; Show writes the toast as one line on standard output.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public class ToastContentBuilder
    {
        private readonly List<string> texts = new List<string>();
        private Uri appLogo;

        public ToastContentBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        public ToastContentBuilder AddAppLogoOverride(Uri uri)
        {
            appLogo = uri;
            return this;
        }

        public void Show()
        {
            var logo = appLogo == null ? "" : $" [{Path.GetFileName(appLogo.LocalPath.Replace('\\', '/'))}]";
            Console.WriteLine($"TOAST: {string.Join(" | ", texts)}{logo}");
            Console.Out.Flush();
        }
    }
}
