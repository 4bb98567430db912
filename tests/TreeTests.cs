/*
 * Tests how StartBuildTree turns a result.xml listing into the tree, and how node checks behave.
 * Each TitlePath segment becomes a folder node, matched by its full text including any MyBaseID
 * but shown without it. Attachments whose files are missing are dropped, and a listing with any
 * other root element is refused. Also covered are string2datetime's parsing and logging, check
 * propagation to ancestors, and CountAllNodes.
 */
using System;
using System.Windows.Forms;
using NUnit.Framework;

namespace x2xbook.Tests
{
    [TestFixture]
    public class TreeTests : FormMainFixture
    {
        private TreeNode folder, sub, deep, page, top;

        /// <summary>Folder > Sub > Deep, Folder > Page, and Top at the root.</summary>
        private void BuildNestedTree()
        {
            string html = WriteFile("p.html", "");
            // Deep is listed first, so Folder, with Sub inside, is created before Top and takes
            // root index 0. Page follows Sub inside Folder.
            BuildTree(Page("Deep", "\\Folder\\Sub", html) + Page("Page", "\\Folder", html) + Page("Top", "", html));
            folder = Tree.Nodes[0];
            sub = folder.Nodes[0];
            deep = sub.Nodes[0];
            page = folder.Nodes[1];
            top = Tree.Nodes[1];
        }

        private static FormMain.NodeData Data(TreeNode node)
        {
            return (FormMain.NodeData)node.Tag;
        }

        [Test]
        public void TitlePathMakesFoldersNamedWithoutMyBaseIdButMatchedWithIt()
        {
            string html = WriteFile("p.html", "");
            // One and C_|%D share the segment Notes MyBaseID=7 and land in one Notes node. Two's
            // MyBaseID=8 makes a second node, also shown as Notes.
            BuildTree(Page("One", "\\Notes MyBaseID=7\\A_|%B", html) + Page("Two", "\\Notes MyBaseID=8", html)
                + Page("C_|%D", "\\Notes MyBaseID=7", html));

            Assert.AreEqual(2, Tree.Nodes.Count);
            TreeNode notes = Tree.Nodes[0];
            Assert.AreEqual("Notes", notes.Text);
            // Path keeps the full segment used for matching, while the shown Text drops the
            // MyBaseID part.
            Assert.AreEqual("Notes MyBaseID=7", Data(notes).Path);
            Assert.AreEqual("folder", Data(notes).Type);
            // Both in a segment and in a title, _|% is shown as a backslash: A_|%B becomes A\B.
            Assert.AreEqual("A\\B", notes.Nodes[0].Text);
            Assert.AreEqual("One", notes.Nodes[0].Nodes[0].Text);
            Assert.AreEqual("C\\D", notes.Nodes[1].Text);
            Assert.AreEqual("Notes", Tree.Nodes[1].Text);
            Assert.AreEqual("Two", Tree.Nodes[1].Nodes[0].Text);
        }

        [Test]
        public void AttachmentWhoseFileIsAbsentIsDropped()
        {
            string present = WriteFile("a.txt", "a");
            // The second attachment's file was never written, so only the first is kept and
            // counted in the title.
            BuildTree(Page("P", "", WriteFile("p.html", ""),
                "<Attachment File=\"" + present + "\"/><Attachment File=\"" + dir + "/gone.txt\"/>"));

            Assert.AreEqual("P(1个附件)", Tree.Nodes[0].Text);
            Assert.AreEqual(new object[] { present }, Data(Tree.Nodes[0]).Attachmentfilelist.ToArray());
        }

        [Test]
        public void ListingWithAnotherRootIsRefused()
        {
            WriteFile("result.xml", "<Other/>");
            Get<TextBox>("tbTempDir").Text = dir;

            // The refusal is a plain Exception whose message is the strMsgErrorXML text.
            Exception ex = Assert.Throws<Exception>(delegate { Call("StartBuildTree"); });
            Assert.AreEqual(Res("strMsgErrorXML"), ex.Message);
        }

        [Test]
        public void DatesAreReadInTheExactFormElseNowAndOnlyAnUnparsableOneIsLogged()
        {
            Assert.AreEqual(new DateTime(2020, 1, 31, 8, 5, 9), Call("string2datetime", "2020-01-31 08:05:09"));
            DateTime before = DateTime.Now;
            // Both null and a date without a time fall back to the current time.
            foreach (string value in new string[] { null, "2020-01-31" })
            {
                Assert.GreaterOrEqual((DateTime)Call("string2datetime", value), before);
            }
            // Neither fallback wrote a log line.
            Assert.AreEqual(0, Get<ListBox>("lbLogs").Items.Count);
            // Month 13 matches the format but is not a valid date, so it also gives the current
            // time, and only this case logs the parse error.
            Assert.GreaterOrEqual((DateTime)Call("string2datetime", "2020-13-31 08:05:09"), before);
            Assert.AreEqual("DateTime error parse", LastLog);
        }

        [Test]
        public void CheckingAPageChecksItsAncestorsAndUncheckingTheLastUnchecksThem()
        {
            BuildNestedTree();
            // Select none unchecks every node, folders included.
            Click("btnSelectNone_Click");
            Assert.IsFalse(folder.Checked || sub.Checked || deep.Checked || page.Checked || top.Checked);

            // Checking a page checks each of its ancestors, but not its siblings or other
            // branches.
            deep.Checked = true;
            Assert.IsTrue(sub.Checked && folder.Checked);
            Assert.IsFalse(page.Checked || top.Checked);

            page.Checked = true;
            // Sub now has no checked child and is unchecked; Folder stays checked because Page
            // still is.
            deep.Checked = false;
            Assert.IsFalse(sub.Checked);
            Assert.IsTrue(folder.Checked);

            // Folder's last checked child is now gone, so Folder is unchecked as well.
            page.Checked = false;
            Assert.IsFalse(folder.Checked);

            Click("btnSelectAll_Click");
            Assert.IsTrue(folder.Checked && sub.Checked && deep.Checked && page.Checked && top.Checked);
        }

        [Test]
        public void CountAllNodesCountsEveryCheckedFolderAndPage()
        {
            BuildNestedTree();
            top.Checked = false;

            // Folder, Sub, Deep and Page are checked and Top is not, so the count is 4, with
            // folders and nested nodes counted.
            Assert.AreEqual(4, Call("CountAllNodes", Tree.Nodes));
        }
    }
}
