/*
 * Checks FormMain's 500-line log limit and Clear button, and when checkReady and prepareStart turn
 * the Export and Start buttons on.
 */
using System.Windows.Forms;
using NUnit.Framework;

namespace x2xbook.Tests
{
    [TestFixture]
    public class LogAndGatingTests : FormMainFixture
    {
        [Test]
        public void LogKeepsTheNewest500LinesAndClearEmptiesIt()
        {
            for (int i = 0; i <= 500; i++)
            {
                form.AddLog("line " + i);
            }
            ListBox logs = Get<ListBox>("lbLogs");
            Assert.AreEqual(500, logs.Items.Count);
            Assert.AreEqual("line 1", logs.Items[0]);
            Assert.AreEqual("line 500", LastLog);

            Click("btnClear_Click");
            Assert.AreEqual(0, logs.Items.Count);
        }

        [Test]
        public void ExportNeedsASourceAndATempFolder()
        {
            TextBox source = Get<TextBox>("tbNyfPath");
            TextBox temp = Get<TextBox>("tbTempDir");
            Button export = Get<Button>("btnConvert2Dir");

            source.Text = "notes.nyf";
            temp.Text = "";
            // checkReady is called by hand after each change rather than relying on the text
            // change to update the button.
            form.checkReady();
            Assert.IsFalse(export.Enabled);
            temp.Text = "temp";
            form.checkReady();
            Assert.IsTrue(export.Enabled);
            source.Text = "";
            form.checkReady();
            Assert.IsFalse(export.Enabled);
        }

        [Test]
        public void StartNeedsATreeAndABookPath()
        {
            Button start = Get<Button>("btnStart");

            // The tree starts empty and tbXBook holds the default book path set on load, so at
            // first only the tree is missing.
            Call("prepareStart");
            Assert.IsFalse(start.Enabled);
            Tree.Nodes.Add("page");
            Call("prepareStart");
            Assert.IsTrue(start.Enabled);
            Get<TextBox>("tbXBook").Text = "";
            Call("prepareStart");
            Assert.IsFalse(start.Enabled);
        }
    }
}
