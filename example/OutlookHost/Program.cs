// The example that plays Outlook's part: it starts the stand-in Outlook over .eml files and loads the
// add-in through its Connect class, as Outlook does.
// OutlookHost [--version V] [--account NAME=ADDRESS]... [--directory FILE] [--outbox DIR] (FILE.eml | FOLDER)...
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Extensibility;
using OutlookStandIn;

namespace OutlookHost
{
    /// <summary>Starts the stand-in Outlook with the add-in.</summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string version = "16.0.0.0", directory = null, outbox = null;
            var accounts = new List<string>();
            var mails = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--version": version = args[++i]; break;
                    case "--account": accounts.Add(args[++i]); break;
                    case "--directory": directory = args[++i]; break;
                    case "--outbox": outbox = args[++i]; break;
                    default:
                        string[] files = Directory.Exists(args[i]) ? Directory.GetFiles(args[i], "*.eml") : new[] { args[i] };
                        Array.Sort(files);
                        mails.AddRange(files);
                        break;
                }
            }
            if (accounts.Count == 0)
            {
                accounts.Add("Ann Lee=ann@acme.example");
            }

            var app = new OutlookApplication(version, accounts, directory, outbox);
            mails.ForEach(mail => app.AddMail(mail));

            IDTExtensibility2 addIn = new NorteNor.Connect();
            Array custom = new object[0];
            addIn.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addIn.OnStartupComplete(ref custom);
            Application.Run(app.ExplorerWindow);
            addIn.OnBeginShutdown(ref custom);
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}
