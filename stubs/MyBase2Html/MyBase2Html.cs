// Stand-in for the helper MyBase2Html.exe, which exports a notes database (.nyf) into a temp folder;
// the real one reads a proprietary format and cannot be had here. This one reads the source as a
// zip archive standing in for the .nyf: each .html/.htm entry is a page, the files in the folder
// "<page>_files/" beside "<page>.html" are that page's attachments, and the other folders are the
// page's title path. It extracts them into the temp folder and lists them in result.xml.
// /word and /msgwnd are accepted and not used: there is no word processor here, and it sends no
// window messages; errors go to the console, and then no result.xml is written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace MyBase2Html
{
    class Program
    {
        static int Main(string[] args)
        {
            string src = null;
            string temp = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("/src="))
                {
                    src = arg.Substring(5);
                }
                if (arg.StartsWith("/temp="))
                {
                    temp = arg.Substring(6);
                }
            }
            try
            {
                // The form writes the temp folder with backslashes; result.xml gets the file
                // system's own separators.
                Export(src, temp.Replace('\\', Path.DirectorySeparatorChar));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        static void Export(string src, string temp)
        {
            using (ZipArchive zip = ZipFile.OpenRead(src))
            {
                List<ZipArchiveEntry> pages = new List<ZipArchiveEntry>();
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string ext = Path.GetExtension(entry.Name).ToLowerInvariant();
                    if (ext == ".html" || ext == ".htm")
                    {
                        pages.Add(entry);
                    }
                }
                // A page inside another page's "_files" folder is one of its attachments.
                pages.RemoveAll(page => pages.Exists(other => page.FullName.StartsWith(FilesFolder(other))));

                Directory.CreateDirectory(temp);
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("CyberArticleImportFiles");
                doc.AppendChild(root);
                foreach (ZipArchiveEntry entry in pages)
                {
                    string folders = entry.FullName.Substring(0, entry.FullName.Length - entry.Name.Length).TrimEnd('/');
                    string attachments = FilesFolder(entry);
                    string date = entry.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    XmlElement file = doc.CreateElement("File");
                    file.SetAttribute("Title", Path.GetFileNameWithoutExtension(entry.Name));
                    file.SetAttribute("TitlePath", folders.Length > 0 ? "\\" + folders.Replace('/', '\\') : "");
                    file.SetAttribute("HtmlFile", Extract(entry, temp));
                    file.SetAttribute("DateCreated", date);
                    file.SetAttribute("DateModified", date);
                    foreach (ZipArchiveEntry attachment in zip.Entries)
                    {
                        if (attachment.FullName.StartsWith(attachments) && attachment.Name.Length > 0)
                        {
                            XmlElement element = doc.CreateElement("Attachment");
                            element.SetAttribute("File", Extract(attachment, temp));
                            file.AppendChild(element);
                        }
                    }
                    root.AppendChild(file);
                }
                doc.Save(Path.Combine(temp, "result.xml"));
            }
        }

        static string FilesFolder(ZipArchiveEntry page)
        {
            string name = page.FullName;
            return name.Substring(0, name.Length - Path.GetExtension(name).Length) + "_files/";
        }

        static string Extract(ZipArchiveEntry entry, string temp)
        {
            string file = Path.GetFullPath(Path.Combine(temp, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            entry.ExtractToFile(file, true);
            return file;
        }
    }
}
