/*
 * Tests FormMain's Start step, which writes the checked pages of the tree into an .xbook zip. Each
 * test builds a three-page tree from a hand-written result.xml listing, unchecks one page, and
 * sets the book path and title. Start is then clicked while a timer answers No to any modal
 * question, and the zip's book.xml and entries are read back. Further tests cover a Close click
 * arriving during the import and a missing xbook.blank beside the executable.
 */
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Xml;
using NUnit.Framework;

namespace x2xbook.Tests
{
    [TestFixture]
    public class ConvertTests : FormMainFixture
    {
        private string book;

        private void PrepareBook()
        {
            string attachment = WriteFile("a.txt", "attached");
            BuildTree(Page("Inside", "\\Folder", WriteFile("inside.html", "<p>inside</p>"), "<Attachment File=\"" + attachment + "\"/>")
                + Page("Top", "", WriteFile("top.html", "<p>top</p>"))
                + Page("Skipped", "", WriteFile("skipped.html", "<p>skipped</p>")));
            // Inside creates the Folder node at root index 0 and Top follows at index 1, so index
            // 2 is Skipped, the page left out of the book.
            Tree.Nodes[2].Checked = false;
            book = Path.Combine(dir, "out.xbook");
            Get<TextBox>("tbXBook").Text = book;
            Get<TextBox>("tbBookTitle").Text = "My book";
        }

        /// <summary>
        /// GetEntry returns null for a missing entry, so a wrong name fails the test here with a
        /// NullReferenceException.
        /// </summary>
        private static string Read(ZipArchive zip, string name)
        {
            using (StreamReader reader = new StreamReader(zip.GetEntry(name).Open()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Clicks Start, and answers No to each question it asks.</summary>
        private void ClickStartAnsweringNo()
        {
            // The Tick handler only runs while Click pumps messages, for example in a message
            // box's own loop or a DoEvents call.
            Timer answerNo = new Timer();
            answerNo.Tick += delegate
            {
                // OpenForms is copied first because closing a box changes that collection during
                // the loop.
                foreach (Form box in new ArrayList(Application.OpenForms))
                {
                    if (box.Modal)
                    {
                        // Setting DialogResult on a modal form closes it with that answer.
                        box.DialogResult = DialogResult.No;
                    }
                }
            };
            answerNo.Start();
            Click("btnStart_Click");
            // Dispose stops the timer; otherwise it would keep ticking in whatever message loop
            // runs next.
            answerNo.Dispose();
        }

        [Test]
        public void StartWritesTheCheckedPagesIntoTheBook()
        {
            PrepareBook();
            ClickStartAnsweringNo();

            Assert.AreEqual(Res("strMsgConvertOk"), LastLog);
            using (ZipArchive zip = ZipFile.OpenRead(book))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Read(zip, "book.xml"));
                Assert.AreEqual("My book", doc.DocumentElement.GetAttribute("Name"));
                XmlElement inside = (XmlElement)doc.SelectSingleNode("/Book/Folder[@Title='Folder']/Article[@Title='Inside']");
                Assert.AreEqual("<p>inside</p>", Read(zip, inside.GetAttribute("Page")));
                // DateCreated comes straight from the listing. The listing has no accessed date,
                // and the expected DateAccessed is DateModified's value.
                Assert.AreEqual("2020-01-31 08:05:09", inside.GetAttribute("DateCreated"));
                Assert.AreEqual("2021-02-01 10:00:00", inside.GetAttribute("DateModified"));
                Assert.AreEqual("2021-02-01 10:00:00", inside.GetAttribute("DateAccessed"));
                Assert.AreEqual("attached", Read(zip, ((XmlElement)inside.SelectSingleNode("Attachment")).GetAttribute("File")));
                XmlElement top = (XmlElement)doc.SelectSingleNode("/Book/Article[@Title='Top']");
                Assert.AreEqual("<p>top</p>", Read(zip, top.GetAttribute("Page")));
                // Skipped was unchecked in PrepareBook, so no element anywhere in book.xml may
                // carry its title.
                Assert.IsNull(doc.SelectSingleNode("//Article[@Title='Skipped']"));
            }
        }

        [Test]
        public void CloseClickedDuringTheImportDoesNotCloseTheForm()
        {
            PrepareBook();
            Timer close = new Timer();
            close.Interval = 1;
            close.Tick += delegate
            {
                // Disposing inside the first tick means the Close button is pressed only once.
                close.Dispose();
                Get<Button>("btnClose").PerformClick();
            };
            close.Start();
            // The timer is then due at the import's first DoEvents.
            System.Threading.Thread.Sleep(50);
            ClickStartAnsweringNo();

            // A Close press during the import is expected to have no effect: the form is not
            // disposed, the last log is still the success message, and the form ends enabled.
            Assert.IsFalse(form.IsDisposed);
            Assert.AreEqual(Res("strMsgConvertOk"), LastLog);
            Assert.IsTrue(form.Enabled);
        }

        [Test]
        public void WithoutTheBlankBookStartOnlyLogsTheError()
        {
            PrepareBook();
            // The template is moved away and restored in finally, so later tests still find it
            // even if Start throws.
            string blank = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "xbook.blank");
            File.Move(blank, blank + ".away");
            try
            {
                Click("btnStart_Click");
            }
            finally
            {
                File.Move(blank + ".away", blank);
            }
            // Exactly one log line, the error, and no book file is written.
            Assert.AreEqual(1, Get<ListBox>("lbLogs").Items.Count);
            Assert.IsFalse(File.Exists(book));
        }
    }
}
