/*
 * Base class for the FormMain tests. SetUp shows a new FormMain and creates an empty folder under
 * the system temp path, and TearDown disposes the form and deletes the folder with everything in
 * it. Helpers read private fields and call private methods by name, write files into the folder,
 * and build a result.xml listing so StartBuildTree can fill the tree without running the helper.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using NUnit.Framework;

namespace x2xbook.Tests
{
    /// <summary>
    /// Opens FormMain as Program does, in a fresh folder of its own, and reaches its private
    /// members by reflection.
    /// </summary>
    public abstract class FormMainFixture
    {
        protected FormMain form;
        protected string dir;

        [SetUp]
        public void OpenForm()
        {
            // A GUID in N form makes each test's folder unique, so files left by one test never
            // reach another.
            dir = Path.Combine(Path.GetTempPath(), "x2xbook-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            form = new FormMain();
            form.Show();
        }

        [TearDown]
        public void CloseForm()
        {
            form.Dispose();
            Directory.Delete(dir, true);
        }

        protected T Get<T>(string name, Form owner = null)
        {
            owner = owner ?? form;
            // Only fields declared on the owner's runtime type are found. A wrong name makes
            // GetField return null, and this line then throws a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        protected object Call(string name, params object[] args)
        {
            try
            {
                return typeof(FormMain).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets tests assert on what the called method
                // itself threw, as Assert.Throws does in TreeTests.
                throw ex.InnerException;
            }
        }

        protected void Click(string handler)
        {
            // Handlers take a sender and EventArgs; they are called here with a null sender.
            Call(handler, null, EventArgs.Empty);
        }

        protected string Res(string name)
        {
            // Uses FormMain's own ResourceManager, so expected messages resolve the same way the
            // form's do.
            return Get<ResourceManager>("LocRM").GetString(name);
        }

        protected TreeView Tree
        {
            get { return Get<TreeView>("treeViewData"); }
        }

        protected string LastLog
        {
            get
            {
                ListBox logs = Get<ListBox>("lbLogs");
                // On an empty log the index is -1, and this throws an ArgumentOutOfRangeException.
                return (string)logs.Items[logs.Items.Count - 1];
            }
        }

        /// <summary>Writes a file into the test's folder and returns its path.</summary>
        protected string WriteFile(string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>Lists the File elements in result.xml, as the helper does, and builds the tree.</summary>
        protected void BuildTree(string files)
        {
            WriteFile("result.xml", "<CyberArticleImportFiles>" + files + "</CyberArticleImportFiles>");
            // StartBuildTree reads result.xml from the folder in the temp box, so the box is
            // pointed at this test's folder.
            Get<TextBox>("tbTempDir").Text = dir;
            Call("StartBuildTree");
        }

        protected static string Page(string title, string titlePath, string htmlFile, string attachments = "")
        {
            // Both dates use the exact yyyy-MM-dd HH:mm:ss form. Arguments are pasted in
            // unescaped, so they must not contain quotes, ampersands or angle brackets.
            return "<File Title=\"" + title + "\" TitlePath=\"" + titlePath + "\" HtmlFile=\"" + htmlFile
                + "\" DateCreated=\"2020-01-31 08:05:09\" DateModified=\"2021-02-01 10:00:00\">" + attachments + "</File>";
        }
    }
}
