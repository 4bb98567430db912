/*
 * Tests the export step: FormMain runs MyBase2Html.exe on the source file, shows the
 * FormCMDProcess log window and runs a timer, timerRunning, then fills the tree from the helper's
 * result.xml. Export fills the two path boxes, clicks the export handler, and pumps messages until
 * the form is enabled again. The tests cover a good zip source, a missing source, a truncated
 * listing and a missing helper executable.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace x2xbook.Tests
{
    [TestFixture]
    public class ExportTests : FormMainFixture
    {
        /// <summary>Exports as the user does; a listing given here stands in for one the helper wrote.</summary>
        private void Export(string source, string listing = null)
        {
            Get<TextBox>("tbNyfPath").Text = source;
            // The temp path is given with a backslash, the same form the first test expects in the
            // folder-clearing log line.
            Get<TextBox>("tbTempDir").Text = dir + "\\temp";
            Click("btnConvert2Dir_Click");
            if (listing != null)
            {
                // The listing is written after the click, so it is in place whatever the click did
                // to the temp folder.
                Directory.CreateDirectory(Path.Combine(dir, "temp"));
                File.WriteAllText(Path.Combine(dir, "temp", "result.xml"), listing);
            }
            // The form is enabled again when the log window's UnLock runs. Until then, DoEvents
            // lets FormMain's timer and events run on this thread, and the 60-second limit turns a
            // hang into the assertion failure below.
            DateTime limit = DateTime.Now.AddSeconds(60);
            while (!form.Enabled && DateTime.Now < limit)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.IsTrue(form.Enabled, "the log window did not give the form back");
        }

        private ListBox LogWindow
        {
            // The log window is FormMain's private field cmdwnd, so its own private lbLogs is
            // read, not FormMain's list.
            get { return Get<ListBox>("lbLogs", Get<FormCMDProcess>("cmdwnd")); }
        }

        [Test]
        public void ExportFillsTheTreeFromTheHelpersListing()
        {
            string source = Path.Combine(dir, "notes.nyf");
            using (ZipArchive zip = ZipFile.Open(source, ZipArchiveMode.Create))
            {
                // Page_files/a.txt sits in the folder named after Folder/Page.html, so the helper
                // lists it as that page's attachment. Folder and Sub become the title path of the
                // pages under them.
                foreach (string name in new string[] { "Top.html", "Folder/Sub/Deep.html", "Folder/Page.html", "Folder/Page_files/a.txt" })
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        writer.Write("<p>" + name + "</p>");
                    }
                }
            }
            Export(source);

            TreeNodeCollection nodes = Tree.Nodes;
            Assert.AreEqual(new string[] { "Top", "Folder" }, new string[] { nodes[0].Text, nodes[1].Text });
            TreeNode folder = nodes[1];
            Assert.AreEqual("Sub", folder.Nodes[0].Text);
            Assert.AreEqual("Deep", folder.Nodes[0].Nodes[0].Text);
            // The suffix after the title carries the attachment count, 1 here.
            Assert.AreEqual("Page(1个附件)", folder.Nodes[1].Text);
            FormMain.NodeData page = (FormMain.NodeData)folder.Nodes[1].Tag;
            Assert.AreEqual("<p>Folder/Page.html</p>", File.ReadAllText(page.Htmlfilepath));
            Assert.AreEqual("<p>Folder/Page_files/a.txt</p>", File.ReadAllText((string)page.Attachmentfilelist[0]));
            // Every node, folder or page, starts checked after a build.
            Assert.IsTrue(nodes[0].Checked && folder.Checked && folder.Nodes[0].Nodes[0].Checked && folder.Nodes[1].Checked);
            Assert.IsTrue(Get<Button>("btnStart").Enabled);
            Assert.IsTrue(Get<Button>("btnConvert2Dir").Enabled);

            // The log window opens with the folder-clearing line and ends with the done line, and
            // its Close button is on once UnLock has run.
            Assert.AreEqual(string.Format(Res("strMsgClearFolder"), dir + "\\temp"), LogWindow.Items[0]);
            Assert.AreEqual(Res("strMsgDoneQuery"), LogWindow.Items[LogWindow.Items.Count - 1]);
            Assert.IsTrue(Get<Button>("btnClose", Get<FormCMDProcess>("cmdwnd")).Enabled);
        }

        [Test]
        public void MissingSourceLeavesTheTreeAndLogsTheError()
        {
            Tree.Nodes.Add("kept");
            Export(Path.Combine(dir, "missing.nyf"));

            // With no source the helper writes no listing, so the old tree is kept and the last
            // log line is the error line.
            Assert.AreEqual(1, Tree.Nodes.Count);
            Assert.AreEqual("kept", Tree.Nodes[0].Text);
            Assert.AreEqual(Res("strMsgErrorQuery"), LogWindow.Items[LogWindow.Items.Count - 1]);
        }

        [Test]
        public void BrokenListingLeavesTheTreeLogsTheErrorAndStopsPolling()
        {
            Tree.Nodes.Add("kept");
            Export(Path.Combine(dir, "missing.nyf"), "<CyberArticleImportFiles><File");

            Assert.AreEqual("kept", Tree.Nodes[0].Text);
            // The done line is second from last, so one more line follows it.
            Assert.AreEqual(Res("strMsgDoneQuery"), LogWindow.Items[LogWindow.Items.Count - 2]);
            Assert.IsFalse(Get<System.Windows.Forms.Timer>("timerRunning").Enabled);
        }

        [Test]
        public void WithoutTheHelperExportGivesTheFormBackAndStopsPolling()
        {
            string helper = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "MyBase2Html.exe");
            // The helper is moved away and restored in finally. Even without it, the export must
            // give the form back and leave timerRunning stopped.
            File.Move(helper, helper + ".away");
            try
            {
                Export(Path.Combine(dir, "notes.nyf"));
            }
            finally
            {
                File.Move(helper + ".away", helper);
            }
            Assert.IsFalse(Get<System.Windows.Forms.Timer>("timerRunning").Enabled);
        }
    }
}
