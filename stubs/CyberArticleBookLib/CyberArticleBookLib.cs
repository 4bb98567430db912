// Stand-in for the book library CyberArticleBookLib, which belongs to the book program and cannot
// be had here. It has only the members x2xbook calls, and writes the book into the .xbook zip in a
// plain layout of its own: book.xml holds the book's name and its tree of folders and articles
// (title, source path, dates, attachments), and each article N has its page in N/page.html and its
// attachments beside it in N/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace CyberArticleBookLib
{
    public class CABookCollection
    {
        // The books registered in this process, as { GUID, file }, at the index AddLocalBook returns.
        private static List<string[]> books = new List<string[]>();

        public int AddLocalBook(string file)
        {
            books.Add(new string[] { Guid.NewGuid().ToString("B"), file });
            return books.Count - 1;
        }

        public string get_GUID(int index)
        {
            return books[index][0];
        }

        internal static string GetFile(string guid)
        {
            foreach (string[] book in books)
            {
                if (book[0] == guid)
                {
                    return book[1];
                }
            }
            throw new ArgumentException("No book is registered as " + guid);
        }
    }

    public class CABook
    {
        private ZipArchive zip;
        private CANode root = new CANode("", true);

        public string Name { get; set; }

        public object RootNode
        {
            get { return root; }
        }

        public void Open(string guid)
        {
            zip = ZipFile.Open(CABookCollection.GetFile(guid), ZipArchiveMode.Update);
        }

        public object CreateFolder(CANode parent, string title)
        {
            return parent.Add(new CANode(title, true));
        }

        public object CreateArticle(CANode parent, string title)
        {
            return parent.Add(new CANode(title, false));
        }

        public void Close()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement book = doc.CreateElement("Book");
            book.SetAttribute("Name", Name);
            doc.AppendChild(book);
            int articles = 0;
            WriteNodes(book, root, ref articles);
            using (Stream stream = zip.CreateEntry("book.xml").Open())
            {
                doc.Save(stream);
            }
            zip.Dispose();
        }

        private void WriteNodes(XmlElement parent, CANode node, ref int articles)
        {
            foreach (CANode child in node.Children)
            {
                XmlElement element = parent.OwnerDocument.CreateElement(child.IsFolder ? "Folder" : "Article");
                element.SetAttribute("Title", child.Title);
                parent.AppendChild(element);
                if (!child.IsFolder)
                {
                    string dir = (++articles) + "/";
                    element.SetAttribute("Page", dir + "page.html");
                    element.SetAttribute("Source", child.Source);
                    element.SetAttribute("DateCreated", child.DateCreated.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                    element.SetAttribute("DateModified", child.DateModified.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                    element.SetAttribute("DateAccessed", child.DateAccessed.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(dir + "page.html").Open(), new UTF8Encoding(false)))
                    {
                        writer.Write(child.Html);
                    }
                    foreach (string file in child.Attachments)
                    {
                        string name = dir + Path.GetFileName(file);
                        zip.CreateEntryFromFile(file, name);
                        XmlElement attachment = parent.OwnerDocument.CreateElement("Attachment");
                        attachment.SetAttribute("File", name);
                        element.AppendChild(attachment);
                    }
                }
                WriteNodes(element, child, ref articles);
            }
        }
    }

    public class CANode
    {
        internal string Title;
        internal bool IsFolder;
        internal string Html = "";
        internal string Source = "";
        internal List<CANode> Children = new List<CANode>();
        internal List<string> Attachments = new List<string>();

        internal CANode(string title, bool isFolder)
        {
            Title = title;
            IsFolder = isFolder;
        }

        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
        public DateTime DateAccessed { get; set; }

        internal CANode Add(CANode child)
        {
            Children.Add(child);
            return child;
        }

        public void InitArticle(string html, string path, CAProfile profile)
        {
            Html = html;
            Source = path;
        }

        public void AddAttachment(string file)
        {
            Attachments.Add(file);
        }
    }

    public class CAProfileCollection
    {
        public object DefaultProfile
        {
            get { return new CAProfile(); }
        }
    }

    // The profile carries no settings here.
    public class CAProfile
    {
    }
}
