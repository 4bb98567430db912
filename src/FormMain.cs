/*
 * Turns a .nyf source into a book file in two stages, each started by a button. Convert deletes
 * the temp folder and launches the external MyBase2Html.exe, and a timer polls until that process
 * exits. The result.xml it leaves in the temp folder is then loaded into a checkable TreeView,
 * with a NodeData object in each node's Tag. Start copies xbook.blank over the destination and
 * opens it through CyberArticleBookLib, then walks the checked nodes, creating a folder or an
 * article for each. The disableCheckEvent flag lets code set check marks in bulk without the
 * AfterCheck handler walking the tree again for every node it changes.
 */
using System; 
using System.Drawing; 
using System.Collections; 
using System.ComponentModel; 
using System.Windows.Forms; 
using System.Resources; 
using System.Threading; 
using System.IO; 
using System.Xml; 

using CyberArticleBookLib; 

namespace x2xbook
{
	/// <summary>
	/// Summary description for FormMain.
	/// </summary>
    public class FormMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Not read or written by any method shown here.
        /// </summary>
        public System.Collections.Hashtable profiles;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tableMain;
        private System.Windows.Forms.TabPage tPageXBook;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnClose;

        private System.Windows.Forms.ProgressBar progressBarConver;
        private System.Windows.Forms.ListBox lbLogs;
        private System.Windows.Forms.Button btnBroserDest;
        private System.Windows.Forms.TextBox tbXBook;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbConvert;
        private System.Windows.Forms.OpenFileDialog openFileDialogNYF;
        private System.Windows.Forms.ImageList imageListNodes;
        private System.Windows.Forms.SaveFileDialog saveFileDialogXBook;
        private System.Windows.Forms.LinkLabel linkAbout;
        /// <summary>
        /// Looks up the localized message strings (strMsg...) by name; base name "x2xbook.FormMain"
        /// in this assembly.
        /// </summary>
        System.Resources.ResourceManager LocRM=new ResourceManager("x2xbook.FormMain",typeof(FormMain).Assembly);
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbBookTitle;
        private System.Windows.Forms.TabPage tPageMyBase;
        private System.Windows.Forms.Button btnSelectNone;
        private System.Windows.Forms.TextBox tbNyfPath;
        private System.Windows.Forms.TreeView treeViewData;
        private System.Windows.Forms.CheckBox chkWord;
        private System.Windows.Forms.Button btnConvert2Dir;
        private System.Windows.Forms.Button btnSelectNyfPath;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbTempDir;
        private System.Windows.Forms.Button btnSelectTempPath;
        private System.Windows.Forms.FolderBrowserDialog tempFolderBrowserDialog;
        private System.Windows.Forms.Button btnSelectAll;
        private System.Windows.Forms.Timer timerRunning;
        /// <summary>
        /// One Process object serves every conversion run; each click sets its StartInfo again
        /// before Start, and the timer reads HasExited from it.
        /// </summary>
        private System.Diagnostics.Process p = new System.Diagnostics.Process(); 

        /// <summary>
        /// Per-node record kept in TreeNode.Tag. The import reads Type, Title, Htmlfilepath, both
        /// dates and the attachment list from it, and double-click navigation reads Type, Url and
        /// Htmlfilepath.
        /// </summary>
        public class NodeData
        {
            public ArrayList Attachmentfilelist
            {
                get
                {
                    return this.attachmentfilelist ;
                }
                set
                {
                    this.attachmentfilelist = value ;
                }
            }

            /// <summary>
            /// Copied to the new article's DateModified and also to its DateAccessed during import.
            /// </summary>
            public DateTime Modifiedatetime
            {
                get
                {
                    return this.modifiedatetime ;
                }
                set
                {
                    this.modifiedatetime = value ;
                }
            }

            /// <summary>
            /// For folder nodes, the raw TitlePath segment (marker text included);
            /// findOrCreateParentNode matches sibling folders on this, not on the shown text.
            /// </summary>
            public string Path
            {
                get
                {
                    return this.path ;
                }
                set
                {
                    this.path = value ;
                }
            }
            public string Htmlname
            {
                get
                {
                    return this.htmlname ;
                }
                set
                {
                    this.htmlname = value ;
                }
            }
            public string Htmlfilepath
            {
                get
                {
                    return this.htmlfilepath ;
                }
                set
                {
                    this.htmlfilepath = value ;
                }
            }
            /// <summary>
            /// "folder" makes a virtual folder on import and does nothing on double-click,
            /// "bookmark" opens Url, and anything else (default "offline") is treated as an HTML
            /// page.
            /// </summary>
            public string Type
            {
                get
                {
                    return this.type ;
                }
                set
                {
                    this.type = value ;
                }
            }
            public string Chars
            {
                get
                {
                    return this.chars ;
                }
                set
                {
                    this.chars = value ;
                }
            }
            public string Icon
            {
                get
                {
                    return this.icon ;
                }
                set
                {
                    this.icon = value ;
                }
            }
            public string Url
            {
                get
                {
                    return this.url ;
                }
                set
                {
                    this.url = value ;
                }
            }
            public string Title
            {
                get
                {
                    return this.title ;
                }
                set
                {
                    this.title = value ;
                }
            }
            public string Comment
            {
                get
                {
                    return this.comment ;
                }
                set
                {
                    this.comment = value ;
                }
            }
            public DateTime Createdatetime
            {
                get
                {
                    return this.createdatetime ;
                }
                set
                {
                    this.createdatetime = value ;
                }
            }
            private string path = "";
            private string htmlname = "index.html";
            private string htmlfilepath = "index.html";
            private string type = "offline";
            private string chars = "utf-8";
            private string icon ;
            private string url="about:blank";
            private string title = "untitled";
            private string comment = "";
            /// <summary>
            /// Both dates default to the moment the NodeData is constructed; string2datetime also
            /// falls back to the current time, so a page with missing dates gets import-time
            /// stamps.
            /// </summary>
            private DateTime createdatetime = System.DateTime.Now;
            private DateTime modifiedatetime = System.DateTime.Now;
            /// <summary>
            /// Holds only attachment paths that existed on disk when the tree was built.
            /// </summary>
            private ArrayList attachmentfilelist = new ArrayList();        
        }

        /// <summary>
        /// While true, treeViewData_AfterCheck does nothing. Bulk check changes set it first,
        /// because setting TreeNode.Checked raises AfterCheck for every node touched.
        /// </summary>
        private bool disableCheckEvent=false;
        /// <summary>
        /// Progress window for the external conversion; created on each Convert click and checked
        /// by the timer through IsHandleCreated before it is used.
        /// </summary>
        private FormCMDProcess cmdwnd = null;

		public FormMain()
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.tableMain = new System.Windows.Forms.TabControl();
            this.tPageMyBase = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.tbTempDir = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnConvert2Dir = new System.Windows.Forms.Button();
            this.btnSelectTempPath = new System.Windows.Forms.Button();
            this.btnSelectNyfPath = new System.Windows.Forms.Button();
            this.chkWord = new System.Windows.Forms.CheckBox();
            this.btnSelectNone = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.tbNyfPath = new System.Windows.Forms.TextBox();
            this.treeViewData = new System.Windows.Forms.TreeView();
            this.imageListNodes = new System.Windows.Forms.ImageList(this.components);
            this.tPageXBook = new System.Windows.Forms.TabPage();
            this.btnClear = new System.Windows.Forms.Button();
            this.lbConvert = new System.Windows.Forms.Label();
            this.btnBroserDest = new System.Windows.Forms.Button();
            this.tbBookTitle = new System.Windows.Forms.TextBox();
            this.tbXBook = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.progressBarConver = new System.Windows.Forms.ProgressBar();
            this.lbLogs = new System.Windows.Forms.ListBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.openFileDialogNYF = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialogXBook = new System.Windows.Forms.SaveFileDialog();
            this.linkAbout = new System.Windows.Forms.LinkLabel();
            this.tempFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.timerRunning = new System.Windows.Forms.Timer(this.components);
            this.tableMain.SuspendLayout();
            this.tPageMyBase.SuspendLayout();
            this.tPageXBook.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableMain
            // 
            this.tableMain.Controls.Add(this.tPageMyBase);
            this.tableMain.Controls.Add(this.tPageXBook);
            resources.ApplyResources(this.tableMain, "tableMain");
            this.tableMain.Name = "tableMain";
            this.tableMain.SelectedIndex = 0;
            // 
            // tPageMyBase
            // 
            this.tPageMyBase.Controls.Add(this.label7);
            this.tPageMyBase.Controls.Add(this.tbTempDir);
            this.tPageMyBase.Controls.Add(this.label6);
            this.tPageMyBase.Controls.Add(this.btnConvert2Dir);
            this.tPageMyBase.Controls.Add(this.btnSelectTempPath);
            this.tPageMyBase.Controls.Add(this.btnSelectNyfPath);
            this.tPageMyBase.Controls.Add(this.chkWord);
            this.tPageMyBase.Controls.Add(this.btnSelectNone);
            this.tPageMyBase.Controls.Add(this.btnSelectAll);
            this.tPageMyBase.Controls.Add(this.tbNyfPath);
            this.tPageMyBase.Controls.Add(this.treeViewData);
            resources.ApplyResources(this.tPageMyBase, "tPageMyBase");
            this.tPageMyBase.Name = "tPageMyBase";
            this.tPageMyBase.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // tbTempDir
            // 
            resources.ApplyResources(this.tbTempDir, "tbTempDir");
            this.tbTempDir.Name = "tbTempDir";
            this.tbTempDir.ReadOnly = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // btnConvert2Dir
            // 
            resources.ApplyResources(this.btnConvert2Dir, "btnConvert2Dir");
            this.btnConvert2Dir.Name = "btnConvert2Dir";
            this.btnConvert2Dir.UseVisualStyleBackColor = true;
            this.btnConvert2Dir.Click += new System.EventHandler(this.btnConvert2Dir_Click);
            // 
            // btnSelectTempPath
            // 
            resources.ApplyResources(this.btnSelectTempPath, "btnSelectTempPath");
            this.btnSelectTempPath.Name = "btnSelectTempPath";
            this.btnSelectTempPath.UseVisualStyleBackColor = true;
            this.btnSelectTempPath.Click += new System.EventHandler(this.btnSelectTempPath_Click);
            // 
            // btnSelectNyfPath
            // 
            resources.ApplyResources(this.btnSelectNyfPath, "btnSelectNyfPath");
            this.btnSelectNyfPath.Name = "btnSelectNyfPath";
            this.btnSelectNyfPath.UseVisualStyleBackColor = true;
            this.btnSelectNyfPath.Click += new System.EventHandler(this.btnSelectNyfPath_Click);
            // 
            // chkWord
            // 
            resources.ApplyResources(this.chkWord, "chkWord");
            this.chkWord.Name = "chkWord";
            this.chkWord.UseVisualStyleBackColor = true;
            this.chkWord.Click += new System.EventHandler(this.chkWord_Click);
            // 
            // btnSelectNone
            // 
            resources.ApplyResources(this.btnSelectNone, "btnSelectNone");
            this.btnSelectNone.Name = "btnSelectNone";
            this.btnSelectNone.UseVisualStyleBackColor = true;
            this.btnSelectNone.Click += new System.EventHandler(this.btnSelectNone_Click);
            // 
            // btnSelectAll
            // 
            resources.ApplyResources(this.btnSelectAll, "btnSelectAll");
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // tbNyfPath
            // 
            resources.ApplyResources(this.tbNyfPath, "tbNyfPath");
            this.tbNyfPath.Name = "tbNyfPath";
            this.tbNyfPath.ReadOnly = true;
            // 
            // treeViewData
            // 
            this.treeViewData.CheckBoxes = true;
            resources.ApplyResources(this.treeViewData, "treeViewData");
            this.treeViewData.ImageList = this.imageListNodes;
            this.treeViewData.ItemHeight = 16;
            this.treeViewData.Name = "treeViewData";
            this.treeViewData.ShowNodeToolTips = true;
            this.treeViewData.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewData_NodeMouseDoubleClick);
            this.treeViewData.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeViewData_AfterCheck);
            // 
            // imageListNodes
            // 
            this.imageListNodes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListNodes.ImageStream")));
            this.imageListNodes.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListNodes.Images.SetKeyName(0, "folder.png");
            this.imageListNodes.Images.SetKeyName(1, "file.png");
            this.imageListNodes.Images.SetKeyName(2, "bookmark.png");
            // 
            // tPageXBook
            // 
            this.tPageXBook.Controls.Add(this.btnClear);
            this.tPageXBook.Controls.Add(this.lbConvert);
            this.tPageXBook.Controls.Add(this.btnBroserDest);
            this.tPageXBook.Controls.Add(this.tbBookTitle);
            this.tPageXBook.Controls.Add(this.tbXBook);
            this.tPageXBook.Controls.Add(this.label5);
            this.tPageXBook.Controls.Add(this.label2);
            this.tPageXBook.Controls.Add(this.progressBarConver);
            this.tPageXBook.Controls.Add(this.lbLogs);
            resources.ApplyResources(this.tPageXBook, "tPageXBook");
            this.tPageXBook.Name = "tPageXBook";
            this.tPageXBook.UseVisualStyleBackColor = true;
            // 
            // btnClear
            // 
            resources.ApplyResources(this.btnClear, "btnClear");
            this.btnClear.Name = "btnClear";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // lbConvert
            // 
            resources.ApplyResources(this.lbConvert, "lbConvert");
            this.lbConvert.Name = "lbConvert";
            // 
            // btnBroserDest
            // 
            resources.ApplyResources(this.btnBroserDest, "btnBroserDest");
            this.btnBroserDest.Name = "btnBroserDest";
            this.btnBroserDest.UseVisualStyleBackColor = true;
            this.btnBroserDest.Click += new System.EventHandler(this.btnBroserDest_Click);
            // 
            // tbBookTitle
            // 
            resources.ApplyResources(this.tbBookTitle, "tbBookTitle");
            this.tbBookTitle.Name = "tbBookTitle";
            this.tbBookTitle.TextChanged += new System.EventHandler(this.tbBookTitle_TextChanged);
            // 
            // tbXBook
            // 
            resources.ApplyResources(this.tbXBook, "tbXBook");
            this.tbXBook.Name = "tbXBook";
            this.tbXBook.ReadOnly = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // progressBarConver
            // 
            resources.ApplyResources(this.progressBarConver, "progressBarConver");
            this.progressBarConver.Name = "progressBarConver";
            this.progressBarConver.Step = 1;
            // 
            // lbLogs
            // 
            this.lbLogs.FormattingEnabled = true;
            resources.ApplyResources(this.lbLogs, "lbLogs");
            this.lbLogs.Name = "lbLogs";
            // 
            // btnStart
            // 
            resources.ApplyResources(this.btnStart, "btnStart");
            this.btnStart.Name = "btnStart";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // openFileDialogNYF
            // 
            this.openFileDialogNYF.DefaultExt = "rdf";
            this.openFileDialogNYF.FileName = "*.nyf";
            resources.ApplyResources(this.openFileDialogNYF, "openFileDialogNYF");
            // 
            // saveFileDialogXBook
            // 
            this.saveFileDialogXBook.DefaultExt = "xbook";
            resources.ApplyResources(this.saveFileDialogXBook, "saveFileDialogXBook");
            // 
            // linkAbout
            // 
            resources.ApplyResources(this.linkAbout, "linkAbout");
            this.linkAbout.Name = "linkAbout";
            this.linkAbout.TabStop = true;
            this.linkAbout.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAbout_LinkClicked);
            // 
            // tempFolderBrowserDialog
            // 
            this.tempFolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // timerRunning
            // 
            this.timerRunning.Tick += new System.EventHandler(this.timerRunning_Tick);
            // 
            // FormMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkAbout);
            this.Controls.Add(this.tableMain);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnStart);
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.tableMain.ResumeLayout(false);
            this.tPageMyBase.ResumeLayout(false);
            this.tPageMyBase.PerformLayout();
            this.tPageXBook.ResumeLayout(false);
            this.tPageXBook.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Starts both paths beside the executable: temp folder "&lt;exe dir&gt;\temp" and
        /// destination "&lt;exe dir&gt;\mybase.xbook".
        /// </summary>
        private void FormMain_Load(object sender, System.EventArgs e)
        {
            this.tbTempDir.Text = getRootPath()+"\\temp";
            this.tbXBook.Text = getRootPath()+"\\mybase.xbook";
        }
        /// <summary>
        /// mybase文件系統中  每個節點可以設置自己的屬性
        /// 這裡需要讀取這個屬性
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        private string getAttributeValue(XmlNode node,string attributeName)
        {
            // Linear scan by exact, case-sensitive attribute name; returns null when the attribute
            // is absent, and callers must handle that.
            foreach(XmlAttribute attribute in node.Attributes)
            {
                if (attribute.Name.Equals(attributeName))
                {
                    return attribute.Value;
                }
            }
            return null ;
        }
        /// <summary>
        /// 找或創建一個父節點
        /// </summary>
        /// <param name="titlepath"></param>
        /// <returns></returns>
        private TreeNode findOrCreateParentNode(string titlepath)
        {
            // Walks a backslash-separated TitlePath from the tree root, reusing or creating one
            // folder node per segment, and returns the deepest one. Example: "\Notes\Work
            // MyBaseID=7" splits into "", "Notes" and "Work MyBaseID=7". The leading "" is
            // skipped, "Notes" is found or added under the root, and "Work" is added under it with
            // Path "Work MyBaseID=7". A null or "" path returns null, which makes the caller add
            // the page at the top level.
            TreeNode parentNode = null ;
            if (titlepath == null )
            {
                return null ;
            }
            // String.Split always returns at least one element, so the result always reaches the
            // loop; "" yields one empty segment.
            string[] path = titlepath.Split( '\\' );
            if (path.Length < 1)
            {
                return null ;
            }

            for ( int i=0; i<path.Length; i++ )
            {
                string node_dir = path[i];
                if ( ( i == 0 ) && node_dir.Equals( "" ) )
                {
                    parentNode = null ;
                    continue;
                }
                // Empty segments, from a doubled or trailing backslash, add no level; parentNode
                // simply carries over.
                if ( node_dir.Length > 0 )
                {
                    TreeNode tempNode = null ;
                    TreeNodeCollection nodes = null;
                    if (parentNode==null)
                    {
                        nodes=this.treeViewData.Nodes;
                    }
                    else
                    {
                        nodes=parentNode.Nodes;
                    }
                    // Only folder nodes are matched, so a page whose title equals a segment is
                    // never reused as a parent.
                    foreach(TreeNode child in nodes)
                    {
                        NodeData data = (NodeData)child.Tag;
                        if ( data != null )
                        {
                            if (data.Type.Equals("folder"))
                            {
                                if (node_dir.Equals( data.Path ))
                                {
                                    tempNode = child;
                                    break;
                                }
                            }
                        }
                    }
                    if (tempNode == null )
                    {
                        // The " MyBaseID=" suffix and everything after it are cut from the shown
                        // name only when the marker starts after index 1. The whole raw segment
                        // stays in Path, so two folders with equal names but different markers
                        // stay separate.
                        int indexMyBaseId = node_dir.IndexOf(" MyBaseID=");
                        string node_name = node_dir ;
                        if (indexMyBaseId > 1)
                        {
                            node_name = node_dir.Substring(0, indexMyBaseId);
                        }
                        // Each "_|%" in the name becomes a backslash, so a literal backslash
                        // inside a title cannot be mistaken for a path separator by the Split
                        // above.
                        node_name=node_name.Replace("_|%", "\\");
                        tempNode = new TreeNode( node_name );
                        NodeData data = new NodeData();
                        data.Type = "folder";
                        data.Path= node_dir;
                        data.Title = node_name;
                        tempNode.Tag= data;
                        tempNode.ImageIndex = 0;
                        tempNode.SelectedImageIndex = 0;
                        nodes.Add(tempNode);
                    }
                    parentNode = tempNode;
                }
            }
            return parentNode;
        }

        private void addNodeToTree(TreeNode tn,XmlNode parent)
        {
            // The document element must be CyberArticleImportFiles; any other root throws a
            // localized error before the tree is touched.
            if (!parent.Name.Equals("CyberArticleImportFiles"))
            {
                throw new Exception(LocRM.GetString("strMsgErrorXML") );
            }
            foreach (XmlNode xmlchild in parent.ChildNodes)
            {
                // Only direct File children of the root are read; every other element is ignored.
                if ( xmlchild.Name == "File" )
                {
                    string title = getAttributeValue(xmlchild,"Title");
                    // Title is required here: when the attribute is missing, getAttributeValue
                    // returns null and Replace throws, ending the whole load.
                    title = title.Replace("_|%", "\\");
                    string titlepath = getAttributeValue(xmlchild,"TitlePath");
                    TreeNode node=null;
                    //添加節點的時候 需要做一個查找判斷已經存在的判斷
                    TreeNode path_node = findOrCreateParentNode(titlepath);
                    if (path_node == null )
                    {
                        node=this.treeViewData.Nodes.Add(title);
                    }
                    else
                    {
                        node=path_node.Nodes.Add(title);
                    }
                    string htmlFilePath = getAttributeValue(xmlchild,"HtmlFile");
                    string createTime = getAttributeValue(xmlchild,"DateCreated");
                    string modifyTime = getAttributeValue(xmlchild,"DateModified");
                    NodeData data = new NodeData();
                    data.Title = title;
                    data.Htmlfilepath = htmlFilePath;
                    data.Type = "offline";
                    data.Createdatetime=string2datetime(createTime);
                    data.Modifiedatetime=string2datetime(modifyTime);
                    // Attachment entries whose file is missing are dropped without a log entry.
                    foreach(XmlNode attach in xmlchild.ChildNodes)
                    {
                        if (attach.Name.Equals("Attachment"))
                        {
                            string attach_filename = getAttributeValue(attach,"File");
                            if (File.Exists(attach_filename))
                            {
                                data.Attachmentfilelist.Add( attach_filename );
                            }
                        }
                    }
                    // Only the displayed text gets the count, for example "Report(2个附件)";
                    // data.Title stays unchanged, so the imported article is named without it.
                    if (data.Attachmentfilelist.Count>0)
                    {
                        node.Text=node.Text+"("+data.Attachmentfilelist.Count+"个附件)";
                    }
                    node.Tag=data;
                }
            }
        }

        /// <summary>
        /// Parses only values of exactly 19 characters, the length of "yyyy-MM-dd HH:mm:ss", in the
        /// invariant culture. Null, any other length, or a failed parse (which is logged) returns
        /// the current time.
        /// </summary>
        private DateTime string2datetime(string value)
        {
            DateTime d=System.DateTime.Now;
            if (value != null )
            {
                if ( value.Length  == 19 )
                {
                    string fmt = "yyyy-MM-dd HH:mm:ss";
                    try
                    {
                        d = DateTime.ParseExact( value , fmt , System.Globalization.CultureInfo.InvariantCulture );
                    }
                    catch(Exception )
                    {
                        // System error;
                        AddLog("DateTime error parse");
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// Checks every node under the guard, so AfterCheck does not fire its own propagation for
        /// each node. StartBuildTree also calls this with null arguments, which the method never
        /// reads.
        /// </summary>
        private void btnSelectAll_Click(object sender, System.EventArgs e)
        {
            disableCheckEvent = true;
            foreach (TreeNode tempNode in treeViewData.Nodes)
            {
                CheckChildren(tempNode,true);
            }
            disableCheckEvent=false;
        }

        private void btnSelectNone_Click(object sender, System.EventArgs e)
        {
            disableCheckEvent = true;
            foreach (TreeNode tempNode in treeViewData.Nodes)
            {
                CheckChildren(tempNode,false);
            }
            disableCheckEvent=false;
        }
        /// <summary>
        /// 設置節點的check屬性。
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="check"></param>
        private void CheckChildren(TreeNode tn, bool check)
        {
            // Sets the node and its entire subtree recursively; a null node is ignored.
            if (tn != null)
            {
                tn.Checked = check;

                foreach (TreeNode child in tn.Nodes)
                {
                    CheckChildren(child,check);
                }
            }
        }
        /// <summary>
        ///任何一個節點呢？需要判斷任何一個節點
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private bool checkTreeNodes(TreeNodeCollection nodes)
        {
            // Looks only at the direct members of the collection, not deeper; true if at least one
            // is checked.
            if (nodes.Count != 0)
            {
                foreach (TreeNode tn in nodes)
                {
                    if (tn.Checked)
                    {
                        return true ;
                    }
                }
            }
            return false ;
        }

        /// <summary>
        /// Keeps checks consistent. Checking a node checks its subtree and every ancestor, and
        /// unchecking a node unchecks its subtree. Each ancestor is then cleared only when no
        /// checked leaf remains below it. The guard is raised around both cases because the Checked
        /// changes made here would otherwise re-enter this handler.
        /// </summary>
        private void treeViewData_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (disableCheckEvent == false)
            {

                TreeNode tn = e.Node;

                if (tn.Checked == true)
                {
                    disableCheckEvent = true;
                    CheckChildren(tn, true);
                    TreeNode parent = tn;
                    while ((parent = parent.Parent) != null)
                    {
                        parent.Checked = true;
                    }
                    disableCheckEvent = false;
                } 
                else
                {
                    disableCheckEvent = true;
                    CheckChildren(tn, false);
                    TreeNode parent = tn;
                    // Example: a folder has leaves A (checked) and B. Unchecking B gives
                    // CountCheckedChildren(folder) == 1, so the folder stays checked. Unchecking A
                    // as well gives 0 and clears it, and the walk continues to the next ancestor.
                    while ((parent = parent.Parent ) != null)
                    {
                        if (CountCheckedChildren(parent) == 0)
                        {
                            parent.Checked = false;
                        }
                    }
                    disableCheckEvent = false;

                }
            }
        }
        /// <summary>
        /// 一個點是否有check的node
        /// </summary>
        /// <param name="tn"></param>
        /// <returns></returns>
        private int CountCheckedChildren(TreeNode tn)
        {
            // Counts checked leaves under tn; inner nodes add only their descendants' counts,
            // never their own check. A node without children counts as a leaf, so an empty checked
            // folder counts 1.
            if (tn == null)
            {
                return 0;
            }
            int n = 0;

            if (tn.GetNodeCount(true )== 0)
            {
                if (tn.Checked)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            foreach (TreeNode child in tn.Nodes)
            {
                n += CountCheckedChildren(child);
            }

            return n;
        }
        /// <summary>
        /// 需要導入的點
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private int CountAllNodes(TreeNodeCollection nodes)
        {
            // The count equals the number of ProcessNode calls ProcessTree will make: one per
            // checked node whose ancestors are all checked. A checked node under an unchecked
            // parent is not counted, and ProcessTree does not reach it either.
            int n = 0;
            foreach (TreeNode node in nodes)
            {
                if (node.Checked)
                {
                    // Every checked folder and page is imported, nested folders too.
                    n++;
                    n +=CountAllNodes(node.Nodes);
                }
            }
            return n ;
        }

        private void navigateNode(NodeData data)
        {
            if (data.Type.Equals("folder"))
            {
                return ;
            }
            if (data.Type.Equals("bookmark"))
            {
                System.Diagnostics.Process.Start(data.Url);
                return ;
            }
            System.Diagnostics.Process.Start("file://" + data.Htmlfilepath);	
        }

        /// <summary>
        /// Returns the text before the last backslash, for example "C:\a\b.html" gives "C:\a"; a
        /// name without a backslash gives "".
        /// </summary>
        private string getPath(string filename)
        {
            int pos = filename.LastIndexOf(@"\");
            if (pos < 0)
            {
                return "";
            }
            string path = filename.Substring( 0 , pos );
            return path ;
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void treeViewData_NodeMouseDoubleClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            TreeNode tn = e.Node;
            if (tn != null)
            {
                // Only leaf nodes open; double-clicking a node with children does nothing here.
                if (tn.GetNodeCount(true) == 0)
                {
                    navigateNode((NodeData)tn.Tag);
                }
            }
        }

        private void btnStart_Click(object sender, System.EventArgs e)
        {
            // Switches to the second tab (tPageXBook), where the log and progress bar are shown.
            this.tableMain.SelectedIndex = 1;
            string file = this.tbXBook.Text;
            try
            {
                if ( File.Exists ( file ) )
                {
                    // Overwriting an existing book needs a Yes; No is the default button, and
                    // answering No stops before any file is touched.
                    DialogResult result = MessageBox.Show(string.Format(LocRM.GetString("strMsgFileExist"),file),LocRM.GetString("strMsgFileExistTitle"),MessageBoxButtons.YesNo,MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.No)
                    {
                        return ;
                    }

                }
                // xbook 是zip格式的， 如果源文件存在 zip中心目录不全的问题会导致错误
                // 解决的方式就是每次重新复制空白的xbook过去
                // 这个地方会出现异常
                File.Copy( getRootPath()+ @"\xbook.blank" , file , true ) ;
            }
            catch(Exception ex)
            {
                AddLog(ex.Message);
                return ;
            }

            // The form stays disabled through the import, so no click that DoEvents lets in can
            // start it again or close the form under it.
            this.Enabled = false ;
            int n = CountAllNodes(this.treeViewData.Nodes);
            // The maximum is set to the number of ProcessNode calls that follow, so the bar fills
            // exactly as each node is imported.
            this.progressBarConver.Maximum = n;
            this.progressBarConver.Value = 0;
            this.lbLogs.Items.Clear();
            AddLog(string.Format( LocRM.GetString("strMsgCount")+n.ToString()) );

            try
            {
                CABookCollection bookcol = new CABookCollection();
                // The new file is registered in the book collection; its GUID, looked up by the
                // returned index, is what CABook.Open takes.
                int gindex = bookcol.AddLocalBook(file);
                string gid = bookcol.get_GUID(gindex);
                CABook objBook =new CABook();
                objBook.Open(gid);
                // Once open, the book is closed even when Name or ProcessTree throws; the
                // exception is then only logged.
                try
                {
                    objBook.Name = this.tbBookTitle.Text ;

                    CANode rootNode = (CANode)objBook.RootNode;

                    ProcessTree(objBook, rootNode, this.treeViewData.Nodes);
                }
                finally
                {
                    objBook.Close();
                }
                AddLog(LocRM.GetString("strMsgConvertOk"));

                DialogResult result = MessageBox.Show(LocRM.GetString("strMsgQueryOpenCa"),LocRM.GetString("strMsgQueryOpenCaTitle"),MessageBoxButtons.YesNo,MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    System.Diagnostics.Process.Start(file);
                }
            }
            catch(Exception ex)
            {
                AddLog(ex.Message);
            }
            this.Enabled = true ;
        }
        /// <summary>
        /// 添加日誌信息
        /// </summary>
        /// <param name="msg"></param>
        public void AddLog(string msg)
        {
            // The latest message also goes into the single-line label. The list keeps at most 500
            // entries, dropping the oldest first, and selects the newest so it scrolls into view.
            lbConvert.Text = msg ;
            if (lbLogs.Items.Count >= 500)
            {
                lbLogs.Items.RemoveAt(0);
            }
            lbLogs.Items.Add(msg);
            lbLogs.SelectedIndex =  lbLogs.Items.Count -1;
        }
        private string getRootPath()
        {
            // Example: an executable at "C:\app\x2xbook.exe" gives "C:\app".
            string path =Application.ExecutablePath ;
            // Directory of the executable, without a trailing separator; callers add "\\name".
            path = path.Substring( 0 , path.LastIndexOf(Path.DirectorySeparatorChar) );
            return path;
        }
        private void btnBroserDest_Click(object sender, System.EventArgs e)
        {
            if ( this.saveFileDialogXBook.ShowDialog() == DialogResult.OK )
            {
                this.tbXBook.Text = saveFileDialogXBook.FileName ;
            }
        }

        private void linkAbout_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start( "http://www.maker.example");
        }

        /// <summary>
        /// Depth-first import. For each checked node in the collection, ProcessNode runs once; when
        /// the node has children, the CANode it returns becomes the parent for importing those
        /// children.
        /// </summary>
        private void ProcessTree(CABook objBook, CANode objRoot, TreeNodeCollection nodes)
        {
            // checkTreeNodes skips the loop when no direct member is checked; the per-node Checked
            // test below gives the same result either way.
            if ( checkTreeNodes( nodes ) )
            {
                foreach (TreeNode tn in nodes)
                {
                    if ( tn.Checked )
                    {
                        if (tn.Nodes.Count == 0 )
                        {
                            //單獨頁面
                            ProcessNode(objBook, objRoot,  tn);
                        }
                        if ( tn.Nodes.Count > 0 )
                        {
                            CANode newVirtualFolder = ProcessNode(objBook,objRoot, tn);
                            ProcessTree(objBook, newVirtualFolder, tn.Nodes);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 作為一個文件添加到mybase中去
        /// </summary>
        /// <param name="objBook"></param>
        /// <param name="caNode"></param>
        /// <param name="treeNode"></param>
        /// <returns></returns>
        private CANode ProcessNode(CABook objBook, CANode caNode, TreeNode treeNode)
        {
            //創建一個節點
            NodeData data =(NodeData) treeNode.Tag;
            // Log line is the localized prefix, the title, and the type in parentheses, for
            // example "<prefix>Report(offline)".
            string msg=LocRM.GetString("strMsgImporting") + data.Title;
            if (data.Type.Length>0)
            {
                msg = msg + "("+data.Type+")" ;
            }
            AddLog(msg);
            this.progressBarConver.Increment(1);
            // DoEvents repaints the log and progress bar during the long import; the form is
            // disabled meanwhile, so its buttons take no clicks.
            Application.DoEvents(); 
            // Folders return the CANode that CreateFolder makes, and ProcessTree passes it on as
            // the parent of the children. Pages always return null.
            if ( data.Type.Equals("folder"))
            {
                // 創建虛擬目錄
                return (CANode)objBook.CreateFolder(caNode, data.Title);
            }
            string path = data.Htmlfilepath;
            try 
            {
                CANode newPage = (CANode)objBook.CreateArticle(caNode, data.Title);
                // The page HTML is read in the system's default ANSI code page, not in the
                // NodeData Chars value.
                StreamReader hs = new StreamReader(path,System.Text.Encoding.Default);
                string code = hs.ReadToEnd();
                hs.Close();
                // Every article is initialized with the library's default profile, using the HTML
                // text and its own file path.
                CAProfileCollection pcol=new CAProfileCollection();
                CAProfile profile = (CAProfile)pcol.DefaultProfile;
                newPage.InitArticle(code, path, profile);
                newPage.DateCreated = data.Createdatetime;
                newPage.DateModified = data.Modifiedatetime;
                newPage.DateAccessed = data.Modifiedatetime;
                if ( data.Attachmentfilelist.Count > 0 )
                {
                    foreach( string attach in data.Attachmentfilelist )
                    {
                        newPage.AddAttachment(attach);
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
            return null ;
        }

        private void btnClear_Click(object sender, System.EventArgs e)
        {
            this.lbLogs.Items.Clear();
        }

        /// <summary>
        /// The path box is read-only, so this dialog is the only way to set the source; checkReady
        /// runs even when the dialog is cancelled.
        /// </summary>
        private void btnSelectNyfPath_Click(object sender, System.EventArgs e)
        {
            if ( this.openFileDialogNYF.ShowDialog() == DialogResult.OK )
            {
                this.tbNyfPath.Text = openFileDialogNYF.FileName ;
            }
            this.checkReady();
        }

        /// <summary>
        /// Convert is enabled only while both the source path and the temp path are non-empty.
        /// </summary>
        public void checkReady()
        {
            if ( this.tbNyfPath.Text.Length > 0 && this.tbTempDir.Text.Length > 0 )
            {
                this.btnConvert2Dir.Enabled = true ;
            }
            else
            {
                this.btnConvert2Dir.Enabled = false ;
            }
        }

        private void btnSelectTempPath_Click(object sender, System.EventArgs e)
        {
            if ( tempFolderBrowserDialog.ShowDialog() == DialogResult.OK )
            {
                string path = tempFolderBrowserDialog.SelectedPath ;
                if ( !path.EndsWith("\\") )
                {
                    path += "\\" ;
                }
                // A "temp" subfolder is always appended, for example "D:\" gives "D:\temp" and
                // "D:\work" gives "D:\work\temp". The recursive delete on Convert therefore
                // removes that subfolder, not the chosen folder itself.
                this.tbTempDir.Text = path + "temp" ;
            }
            this.checkReady();
        }

        private void btnConvert2Dir_Click(object sender, System.EventArgs e)
        {
            // The button and the whole form stay disabled while the helper runs; the Convert
            // button is re-enabled only through checkReady on a later path change or chkWord
            // click.
            this.btnConvert2Dir.Enabled = false ;

            cmdwnd = new FormCMDProcess(this);

            cmdwnd.Show();

            this.Enabled = false ;

            try
            {
                cmdwnd.AddLog(string.Format( LocRM.GetString("strMsgClearFolder"), this.tbTempDir.Text ));
                // Recursive delete of the temp folder before each run; a failure such as a missing
                // folder is only logged, and the run continues.
                Directory.Delete(this.tbTempDir.Text,true);
            }
            catch( Exception ex )
            {
                cmdwnd.AddLog( ex.Message );
            }

            try
            {
                // The progress window's handle goes to the helper as /msgwnd. Example argument
                // string: /src="C:\a.nyf" /temp="D:\work\temp" /word=1 /msgwnd=1234.
                int selfHandle = cmdwnd.Handle.ToInt32();
                string path = this.getRootPath() + @"\MyBase2Html.exe";
                cmdwnd.AddLog( path );
                // The source and temp paths are quoted, so a space does not split them and Mono
                // does not read a backslash in them as an escape.
                string arguments =  "/src=\"" + this.tbNyfPath.Text + "\" /temp=\"" + this.tbTempDir.Text + "\" /word=" + (this.chkWord.Checked ? "1":"0") + " /msgwnd=" + selfHandle.ToString();
                cmdwnd.AddLog( arguments );
                this.p.StartInfo.FileName = path;
                this.p.StartInfo.Arguments = arguments;
                this.p.Start();
                // The timer polls only once p has started; a failed start leaves it off.
                this.timerRunning.Enabled = true ;
            }
            catch( Exception ex)
            {
                cmdwnd.AddLog( ex.Message );
                cmdwnd.UnLock();
            }
        }

        private void timerRunning_Tick(object sender, System.EventArgs e)
        {
            // Waits quietly until the helper process has exited; until then each tick does
            // nothing.
            if (p.HasExited)
            {
                // finish convert
                if (cmdwnd.IsHandleCreated)
                {
                    cmdwnd.AddLog(LocRM.GetString("strMsgDoneQuery"));
                    FileInfo fi=new FileInfo(this.tbTempDir.Text+"\\result.xml");
                    if (!fi.Exists)
                    {
                        cmdwnd.AddLog(LocRM.GetString("strMsgErrorQuery") );
                    }
                    else
                    {
                        // A broken listing is only logged, so the form is still given back.
                        try
                        {
                            StartBuildTree();
                        }
                        catch (Exception ex)
                        {
                            cmdwnd.AddLog(ex.Message);
                        }
                    }
                    cmdwnd.UnLock();
                }
                // Stopping here means each run's result is handled once, however many ticks follow
                // the exit.
                this.timerRunning.Enabled = false ;
            }

        }

        /// <summary>
        /// Rebuilds the tree from the helper's result.xml, checks every node, and re-evaluates
        /// whether Start can be enabled; doc.Load throws on malformed XML, and the timer's tick
        /// logs it.
        /// </summary>
        private void StartBuildTree()
        {
            string xmlfile = this.tbTempDir.Text+"\\result.xml";
            XmlDocument doc = new XmlDocument();
            // Loading first means a malformed result.xml throws before Nodes.Clear, so the
            // previous tree stays in place.
            doc.Load(xmlfile);

            // The tree is emptied before each rebuild, so a second conversion replaces the nodes
            // instead of merging into folders that findOrCreateParentNode would reuse.
            this.treeViewData.Nodes.Clear();
            addNodeToTree(null,doc.DocumentElement);
            this.btnSelectAll_Click(null,null);
            prepareStart();
        }

        private void chkWord_Click(object sender, System.EventArgs e)
        {
            this.checkReady();
        }
        /// <summary>
        /// 準備開始轉換
        /// </summary>
        private void prepareStart()
        {
            // Start needs a non-empty tree and a destination path; the book title is not checked,
            // so it may be empty.
            if (this.treeViewData.Nodes.Count > 0 && this.tbXBook.Text.Length > 0 )
            {
                this.btnStart.Enabled = true ;
            }
            else
            {
                this.btnStart.Enabled = false ;
            }

        }

        /// <summary>
        /// Re-evaluates the Start button on each title edit.
        /// </summary>
        private void tbBookTitle_TextChanged(object sender, System.EventArgs e)
        {
            prepareStart();
        }

    }
}
