/*
 * Checks FormMain's state right after Show: temp and book paths beside the executable, joined with
 * backslashes, three node images, and both action buttons off.
 */
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace x2xbook.Tests
{
    [TestFixture]
    public class StartTests : FormMainFixture
    {
        [Test]
        public void LoadPutsTempFolderAndBookBesideTheProgram()
        {
            string root = Path.GetDirectoryName(Application.ExecutablePath);
            Assert.AreEqual(root + "\\temp", Get<TextBox>("tbTempDir").Text);
            Assert.AreEqual(root + "\\mybase.xbook", Get<TextBox>("tbXBook").Text);
            Assert.AreEqual(3, Get<ImageList>("imageListNodes").Images.Count);
            Assert.IsFalse(Get<Button>("btnConvert2Dir").Enabled);
            Assert.IsFalse(Get<Button>("btnStart").Enabled);
        }
    }
}
