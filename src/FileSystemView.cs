/*
 * Presents one shadow copy's directory tree, rooted at GlobalVariables.LinkedVSCLocation followed
 * by "\vsc" and the vsc value, with folders in a tree on the left and a detailed list on the
 * right, and copies selected rows to a folder the user picks. Clicking a tree node or
 * double-clicking a folder row rebuilds the list and sets the shared path field, which the copy
 * step later reads to build full source paths. Copying collects those paths into selectedFiles on
 * the UI thread, then a BackgroundWorker runs Copy, which starts CopyFolder.cmd or CopyFile.cmd
 * from the batch folder once per entry. Copy reports progress in tenths of the total file count.
 * Before each launch it checks the cancel flag, which the Cancel button sets, and
 * bw_RunWorkerCompleted shows the outcome and the log location.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace VSCToolset {
  public class FileSystemView : System.Windows.Forms.Form {

    /// <summary>
    /// Full source paths for the current copy, rebuilt by listView1_mnuCopy_Click on the UI thread
    /// and then read by Copy on the worker thread.
    /// </summary>
    private List<string> selectedFiles = new List<string>();
    /// <summary>
    /// Set by cancelButton_Click, reset to false when Copy starts, checked by Copy before each
    /// script launch, and read by bw_RunWorkerCompleted to choose its message.
    /// </summary>
    public bool cancel = false;
    /// <summary>
    /// Appended after "\vsc" to form the browsed root and after "\VSC" to form the log folder; for
    /// example "3" gives LinkedVSCLocation\vsc3\.
    /// </summary>
    public string vsc = "";
    //This string holds onto the path of our selected folder in the tree view.
    public string path = "";
    /// <summary>
    /// Holds the reformatted window title built in the constructor.
    /// </summary>
    public string vscDate = "";
    private BackgroundWorker bw = new BackgroundWorker();
    private SplitContainer splitContainer1;
    private TreeView treeView1;
    private ListView listView1;
    private ColumnHeader FileName;
    private ColumnHeader Type;
    private ColumnHeader Size;
    private ColumnHeader Creation;
    private ColumnHeader LastModified;
    private ColumnHeader Accessed;
    private ImageList imageList1;
    private ImageList imageList2;
    private FolderBrowserDialog folderBrowser;
    private NotifyIcon notifyIcon1;
    private Label label1;
    private ProgressBar progressBar;
    private GroupBox groupBox1;
    private Button cancelButton;
    private IContainer components;
    /// <summary>
    /// Target folder from the folder browser; cleared on each copy click and passed to every script
    /// launch.
    /// </summary>
    private string savePath = "";
    /// <summary>
    /// -1 means no column has been sorted yet, so the first click on any column (index 0 or more)
    /// counts as a new column and sorts ascending.
    /// </summary>
    private int sortColumn = -1;
    
    /*  
     * This is our constructor for the form, once we initalize and populate the form we 
     * then create our context menus. After this is done we pass the controls to the
     * appropriate method allowing the user to copy or view files.
     */
    public FileSystemView(string vscToView, string date){
        //Setup the form so we can view it, then populate it with the proper files.
        InitializeComponent();
        // The progress panel stays hidden until a copy starts.
        groupBox1.Visible = false;
        bw.WorkerSupportsCancellation = true;
        bw.WorkerReportsProgress = true;
        // Copy runs on a worker thread, while ProgressChanged and RunWorkerCompleted are raised
        // back on the thread that started the worker, here the UI thread, so their handlers can
        // touch controls directly.
        bw.DoWork += new DoWorkEventHandler(Copy);
        bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        
        //Allows the user to right-click and copy files or to choose what view they would like.
        ContextMenuStrip cs = new ContextMenuStrip();
        ToolStripMenuItem mnuCopy = new ToolStripMenuItem("Copy");
        ToolStripMenuItem mnuView = new ToolStripMenuItem("View");
        ToolStripMenuItem mnuDetails = new ToolStripMenuItem("Details");
        ToolStripMenuItem mnuList = new ToolStripMenuItem("List");
        ToolStripMenuItem mnuSmall = new ToolStripMenuItem("Small Icons");
        ToolStripMenuItem mnuLarge = new ToolStripMenuItem("Large Icons");
        ToolStripMenuItem mnuTile = new ToolStripMenuItem("Tile");
        this.label1.Text = "Copying Files, Please Wait...";

        //Assign our context menu the copy and view options and also then make our context menu acive.
        cs.Items.AddRange(new ToolStripItem[] { mnuCopy, mnuView});
        mnuView.DropDownItems.AddRange(new ToolStripItem[] { mnuDetails, mnuList, mnuSmall,
                                                                                   mnuLarge, mnuTile});
        this.listView1.ContextMenuStrip = cs;
        
        //Add our click events for all of our toolstrip clicks.
        mnuCopy.Click += listView1_mnuCopy_Click;
        mnuDetails.Click += listView1_mnuDetails_Click;
        mnuSmall.Click += listView1_mnuSmallIcons_Click;
        mnuLarge.Click += listView1_mnuLargeIcons_Click;
        mnuList.Click += listView1_mnuList_Click;
        mnuTile.Click += listView1_mnuTile_Click;
        this.listView1.ColumnClick += listView1_ColumnClick;
        
        //Create our image lists for the list view and tree view.
        this.treeView1.ImageList = this.imageList1;
        // Both lists hold the folder image at index 0 and the document image at index 1. Rows use
        // ImageIndex 0 for directories, and listView1_MouseDoubleClick relies on that to tell
        // folders from files.
        this.listView1.SmallImageList = this.imageList1;
        this.listView1.LargeImageList = this.imageList2;


        //Finally, get the path and start to populate our tree view.
        vsc = vscToView;
        // Rewrites the caption passed in. For example "VSC3: stamp" becomes "ShadowCopy3 (stamp)":
        // every "VSC" is replaced, every ": " becomes " (", and one ")" is appended at the end.
        date = date.Replace("VSC", "ShadowCopy");
        date = date.Replace(": ", " (");
        date = date.Insert(date.Length, ")");
        this.Text = date;
        vscDate = date;
        // vsc must be assigned before this call, because the root directory path is built from it.
        // The navigation events are wired only after the first fill.
        PopulateTreeView();
        this.listView1.MouseDoubleClick += listView1_MouseDoubleClick;
        this.treeView1.NodeMouseClick += treeView1_NodeMouseClick;
    }
    private class ListViewItemComparer : System.Collections.IComparer {
        private int col;
        private SortOrder order;
        /// <summary>
        /// Defaults to column 0 in ascending order.
        /// </summary>
        public ListViewItemComparer() {
            col = 0;
            order = SortOrder.Ascending;
        }
        public ListViewItemComparer(int column, SortOrder order) {
            col = column;
            this.order = order;
        }
        /// <summary>
        /// Both cells are first parsed as dates, so the three time columns sort by time. If either
        /// cell fails to parse, two whole numbers, as in the Size column, are compared as numbers
        /// and anything else as plain text. Descending order simply negates the result.
        /// </summary>
        public int Compare(object x, object y) {
            // The initial -1 is always overwritten. DateTime.Parse throws on text that is not a
            // date, including the empty Size cell of a directory, and the catch then picks the
            // numeric or text comparison. For example, "" compared with "512" fails the long parse
            // and falls back to String.Compare, so directories come before files in an ascending
            // Size sort.
            int returnVal = -1;
            try {
                System.DateTime firstDate = System.DateTime.Parse(((ListViewItem)x).SubItems[col].Text);
                System.DateTime secondDate = System.DateTime.Parse(((ListViewItem)y).SubItems[col].Text);
                returnVal = System.DateTime.Compare(firstDate, secondDate);
            } catch {
                long firstSize, secondSize;
                if (long.TryParse(((ListViewItem)x).SubItems[col].Text, out firstSize) && long.TryParse(((ListViewItem)y).SubItems[col].Text, out secondSize))
                    returnVal = firstSize.CompareTo(secondSize);
                else
                    returnVal = String.Compare(((ListViewItem)x).SubItems[col].Text,
                                            ((ListViewItem)y).SubItems[col].Text);
            }
            // Negating the result reverses any of the three comparisons.
            if (order == SortOrder.Descending)
                returnVal *= -1;
            return returnVal;
        }
    }

    /// <summary>
    /// A click on a different column sorts it ascending, and a repeat click on the same column
    /// flips the direction. For example: Size ascending, Size again gives descending, then Name
    /// gives ascending. e.Column is the index in Columns, which is the same order as the row
    /// subitems, so sorting stays correct even though DisplayIndex shows the columns in another
    /// order.
    /// </summary>
    private void listView1_ColumnClick(object sender, ColumnClickEventArgs e) {
        if (e.Column != sortColumn) {
            // Set the sort column to the new column.
            sortColumn = e.Column;
            // Set the sort order to ascending by default.
            listView1.Sorting = SortOrder.Ascending;
        } else {
            // Determine what the last sort order was and change it.
            if (listView1.Sorting == SortOrder.Ascending)
                listView1.Sorting = SortOrder.Descending;
            else
                listView1.Sorting = SortOrder.Ascending;
        }

        // Call the sort method to manually sort.
        listView1.Sort();
        // Set the ListViewItemSorter property to a new ListViewItemComparer
        // object.
        this.listView1.ListViewItemSorter = new ListViewItemComparer(e.Column,
                                                          listView1.Sorting);
    }

    /// <summary>
    /// Does nothing when the root directory is missing, so the tree and the list both stay empty.
    /// </summary>
    private void PopulateTreeView(){
        /*
         * This method populates the tree view that is located on the left hand side of the 
         * window and allows the user to view and choose specific directories. This method
         * iterates through the given VSC and adds folders and files to our first node.
         */
        DirectoryInfo di = new DirectoryInfo(GlobalVariables.LinkedVSCLocation + "\\vsc" + vsc + "\\");
        if (di.Exists == true){
                // The root node's text is a single backslash. With the tree's path separator this
                // makes a child's FullPath start with two backslashes, for example "\\Windows".
                // Later path building tolerates or collapses that doubled separator.
                treeView1.Nodes.Add("\\");
                treeView1.SelectedNode = treeView1.Nodes[0];
                foreach (DirectoryInfo sd in di.GetDirectories())
                {
                    treeView1.Nodes[0].Nodes.Add(sd.Name);
                }
                // The root already holds every top-level folder, so clicking it later adds no
                // duplicates, thanks to the count check in treeView1_NodeMouseClick.
                treeView1.Nodes[0].Expand(); //expands our first node.
                PopulateFirstListView();
        }
    }

    /*
     * This method is immediately called after the tree view is populated. The method 
     * populates the listview that is directly to the right of the tree view. This allows
     * the files and folders to be displayed nicely.
     */
    private void PopulateFirstListView(){
        // Fills the list for the root. Directories come first with image 0, then files with image
        // 1.
        DirectoryInfo di = new DirectoryInfo(GlobalVariables.LinkedVSCLocation + "\\vsc" + vsc + "\\");
        TreeNode rootNode = treeView1.Nodes[0];
        try
        {
            foreach (DirectoryInfo sd in di.GetDirectories())
            {
                ListViewItem viewItem = new ListViewItem(sd.Name, 0);
                // A new ListViewItem already has subitem 0 holding its text. After AddRange a
                // directory row has 8 subitems and a file row has 7. Only indices 0 to 5 are
                // written, one for each of the six columns.
                ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[]
                    { new ListViewItem.ListViewSubItem(viewItem, ""), new ListViewItem.ListViewSubItem(viewItem, ""),
                    new ListViewItem.ListViewSubItem(viewItem, ""), new ListViewItem.ListViewSubItem(viewItem, ""),
                    new ListViewItem.ListViewSubItem(viewItem, ""), new ListViewItem.ListViewSubItem(viewItem, ""), new ListViewItem.ListViewSubItem(viewItem, "")};
                viewItem.SubItems.AddRange(subItems);
                
                viewItem.SubItems[0].Text = sd.Name;
                viewItem.SubItems[1].Text = "Directory";
                viewItem.SubItems[2].Text = "";
                viewItem.SubItems[3].Text = sd.CreationTime.ToString();
                viewItem.SubItems[4].Text = sd.LastWriteTime.ToString();
                viewItem.SubItems[5].Text = sd.LastAccessTime.ToString();

                listView1.Items.Add(viewItem);
                viewItem.ImageIndex = 0;
        }
        foreach(FileInfo file in di.GetFiles()){
            ListViewItem viewItem = new ListViewItem(file.Name, 1);
            ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[]
                { new ListViewItem.ListViewSubItem(viewItem, ""), new ListViewItem.ListViewSubItem(viewItem, ""),
                new ListViewItem.ListViewSubItem(viewItem, ""), new ListViewItem.ListViewSubItem(viewItem, ""),
                new ListViewItem.ListViewSubItem(viewItem, ""), new ListViewItem.ListViewSubItem(viewItem, "")};
            viewItem.SubItems.AddRange(subItems);
                
            viewItem.SubItems[0].Text = file.Name;
            viewItem.SubItems[1].Text = "File";
            // Size is the raw byte count as a plain integer, so the comparer sorts this column
            // numerically.
            viewItem.SubItems[2].Text = file.Length.ToString();
            viewItem.SubItems[3].Text = file.CreationTime.ToString();
            viewItem.SubItems[4].Text = file.LastWriteTime.ToString();
            viewItem.SubItems[5].Text = file.LastAccessTime.ToString();


            listView1.Items.Add(viewItem);
            viewItem.ImageIndex = 1;
        }
        }
        catch (Exception error)
        {
            // Any error stops the fill and shows a warning; rows added before the error stay in
            // the list.
            MessageBox.Show(error.Message, "VSC Toolset", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e) {
      // The argument's percentage is ignored. The bar is left at its default 0 to 100 range with a
      // step of 10, so each report adds ten and ten reports fill it.
      progressBar.PerformStep();
    }
    
    //Gets the total number of files
    private long GetNumFilesToCopy(List<string> selected){
        long totalFiles =0;
        foreach (string s in selected) {
            try {
                if (System.IO.Directory.Exists(s))
                    totalFiles += Directory.GetFiles(s, "*", System.IO.SearchOption.AllDirectories).Length;

                if (System.IO.File.Exists(s))
                    ++totalFiles;
                
            } catch (System.UnauthorizedAccessException) {
                ++totalFiles;

            } catch (Exception) {
              
            }
        }
        return totalFiles;
    }
    
    /*
     * This is the copy listener that checks that at least one listview item is selected.
     * If so, it then asks for the user for a folder to copy to and proceeds
     * to start the process for copying and giving visual progress using our backgroundworker.
     */
    private void listView1_mnuCopy_Click(object sender, EventArgs e) {
        if (listView1.SelectedItems.Count > 0) {
            savePath = "";
            folderBrowser.ShowNewFolderButton = true;
            folderBrowser.Description = "Select Target Folder";
            
            if (folderBrowser.ShowDialog() == DialogResult.OK) {
                savePath = folderBrowser.SelectedPath;
                // The bar restarts at 0 and the progress panel covers the list. The list stays
                // disabled until bw_RunWorkerCompleted enables it again.
                progressBar.Value = 0;
                groupBox1.Visible = true;
                groupBox1.BringToFront();
                this.listView1.Enabled = false;
                this.selectedFiles.Clear();
                foreach (ListViewItem i in listView1.SelectedItems){
                    // path is "" until a node or folder has been opened. For example, with path
                    // "\\Windows" and row "a.txt" this gives
                    // LinkedVSCLocation\vsc3\\Windows\a.txt. The Replace then turns each
                    // non-overlapping pair of backslashes into one, giving ...\vsc3\Windows\a.txt.
                    string itemPath = GlobalVariables.LinkedVSCLocation + "\\vsc" + vsc + this.path + "\\" + i.Text;
                    itemPath = itemPath.Replace("\\\\", "\\");
                    this.selectedFiles.Add(itemPath);
                }

                // A new run starts only when the worker is idle.
                if (!(bw.IsBusy == true)) {
                    bw.RunWorkerAsync();
                }
            }

        } else {
            MessageBox.Show("You must select a file or folder!", "VSC Toolset", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    //After our copy process is complete, this method activates to close our backgroundworker.
    private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      groupBox1.Visible = false;
      listView1.Enabled = true;
        // An error thrown by Copy is reported as a failed copy. Otherwise the cancel flag decides
        // whether the message reports a cancelled or a completed copy. Both point at the same
        // per-day, per-shadow-copy log.
        if (e.Error != null) {
            // An exception thrown inside Copy reaches this handler as e.Error.
            MessageBox.Show("Copy Failed!  " + e.Error.Message, "VSC Toolset", MessageBoxButtons.OK, MessageBoxIcon.Error);
        } else if (cancel == true) {
            MessageBox.Show("Copy Canceled!  See robocopy log for details on copy process." + System.Environment.NewLine + "Path to log: " + GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs\\" +DateTime.Today.Month.ToString().Trim()+"-"+DateTime.Today.Day.ToString().Trim()+"-"+DateTime.Today.Year.ToString().Trim()+"\\VSC" + vsc +"\\robocopyLog.txt", "VSC Toolset", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        } else {
            MessageBox.Show("Copy Complete!  See robocopy log for details on copy process." + System.Environment.NewLine + "Path to log: " + GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs\\" +DateTime.Today.Month.ToString().Trim()+"-"+DateTime.Today.Day.ToString().Trim()+"-"+DateTime.Today.Year.ToString().Trim()+"\\VSC" + vsc +"\\robocopyLog.txt", "VSC Toolset", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
    
    /*
     * This method does the actual copying to the file system using our specific given
     * batch file. The method also checks for a cancel before each copy, and if found, stops
     * before running the next batch file.
     */

   
    private void Copy(object sender, DoWorkEventArgs e) {
        // Runs on the worker thread, which is why the label is updated through Invoke.
        cancel = false;
        label1.Invoke((MethodInvoker)delegate { label1.Text = "Copying Files, Please Wait..."; });
        long curCount = 0; //This hold the current value that will be checked against the total to update our progress bar.
        // percent is the next progress threshold as a fraction of count. After each entry
        // finishes, at most one report is made and the threshold rises by 0.1. For example, with
        // count 41 and a 40-file folder followed by one file: 40 is at least 4.1, so one report
        // and the threshold becomes 0.2; then 41 is at least 8.2, so another report and it becomes
        // 0.3. The bar ends at 20. When count is 0, every entry reports.
        double percent = 0.1;
        long count = GetNumFilesToCopy(this.selectedFiles);

        // Creating log output directories
        if (!Directory.Exists(GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs")) // Root logging dir
            Directory.CreateDirectory(GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs");
        // Log folders are created level by level: the root, then a folder named month-day-year
        // joined by hyphens without zero padding, then VSC plus the vsc value. Every script launch
        // writes its log under the last one.
        if (!Directory.Exists(GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs\\" +DateTime.Today.Month.ToString().Trim()+"-"+DateTime.Today.Day.ToString().Trim()+"-"+DateTime.Today.Year.ToString().Trim())) // Date-Specific logging dir
            Directory.CreateDirectory(GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs\\" +DateTime.Today.Month.ToString().Trim()+"-"+DateTime.Today.Day.ToString().Trim()+"-"+DateTime.Today.Year.ToString().Trim());
        if (!Directory.Exists(GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs\\" +DateTime.Today.Month.ToString().Trim()+"-"+DateTime.Today.Day.ToString().Trim()+"-"+DateTime.Today.Year.ToString().Trim() + "\\VSC" + vsc)) // VSC-Specific logging dir
            Directory.CreateDirectory(GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs\\" +DateTime.Today.Month.ToString().Trim()+"-"+DateTime.Today.Day.ToString().Trim()+"-"+DateTime.Today.Year.ToString().Trim() + "\\VSC" + vsc);
        Application.DoEvents();

        foreach (string s in selectedFiles) {
            string filename = "";
            string arguments = "";
            string batFile = "";
            int numFilesToCopy = 0;
            if (System.IO.Directory.Exists(s)) {
                // Takes the text after the last backslash. Substring keeps the backslash and the
                // name, and Remove drops the backslash. For example, ...\Windows\System32 gives
                // "System32".
                filename = s.Substring(s.LastIndexOf("\\"),(s.Length - s.LastIndexOf("\\"))).Remove(0,1);
                // The folder script gets three quoted arguments: the source folder, a target of
                // savePath plus that folder's name, and the log file.
                arguments = "\""+s + "\" \"" + savePath + "\\" + filename + "\" \"" + GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs\\" + DateTime.Today.Month.ToString().Trim() + "-" + DateTime.Today.Day.ToString().Trim() + "-" + DateTime.Today.Year.ToString().Trim() + "\\VSC" + vsc + "\\robocopyLog.txt\"";
                batFile = "CopyFolder.cmd";

                // Count the files in this directory.
                try {
                    numFilesToCopy = Directory.GetFiles(s, "*", System.IO.SearchOption.AllDirectories).Length;
                } catch (System.UnauthorizedAccessException) {
                    // Access-denied folders count as 1, matching GetNumFilesToCopy, so the running
                    // total stays consistent with count.
                    numFilesToCopy = 1;
                }

            } else if (System.IO.File.Exists(s)) {
                filename = s.Substring(s.LastIndexOf("\\"),(s.Length - s.LastIndexOf("\\"))).Remove(0,1);
                // The file script gets four quoted arguments: the parent directory (root plus
                // path), savePath, the file name, and the log file.
                arguments = "\"" + GlobalVariables.LinkedVSCLocation + "\\vsc" + vsc + path + "\" \"" + savePath + "\" \"" + filename + "\" \"" + GlobalVariables.SaveLocation + "\\VSCToolset_Output\\RobocopyLogs\\" + DateTime.Today.Month.ToString().Trim() + "-" + DateTime.Today.Day.ToString().Trim() + "-" + DateTime.Today.Year.ToString().Trim() + "\\VSC" + vsc + "\\robocopyLog.txt\"";
                batFile = "CopyFile.cmd";
                numFilesToCopy = 1;
            }
            // Opening the script here throws if it is missing, before any process starts. The
            // error then ends the run and is shown as "Copy Failed!".
            StreamReader input = new StreamReader(System.Environment.CurrentDirectory + "\\batch\\" + batFile);
            while (!input.EndOfStream){
                string line = input.ReadLine();
            }
            input.Close();
            Application.DoEvents();

            // Cancel is checked only between entries. A script that is already running is waited
            // out, so cancellation takes effect before the next launch.
            if (cancel != true) {
            using (Process process = new Process()) {
                // The script runs with no shell and no window. WaitForExit blocks the worker
                // thread until the script finishes, which keeps the launches sequential.
                process.StartInfo.WorkingDirectory = System.Environment.CurrentDirectory;
                process.StartInfo.FileName = System.Environment.CurrentDirectory + "\\batch\\" + batFile;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                Application.DoEvents();
                process.WaitForExit();
            }
                curCount += numFilesToCopy;

                if (curCount >= (count * percent)) {
                    bw.ReportProgress((int)(percent * 100));
                    percent += 0.1;
                }
                // Returns after the last entry. IndexOf finds the first matching path.
                if (selectedFiles.IndexOf(s) == selectedFiles.Count -1) {
                    return;
                }
            } else {
                // CancelAsync only sets CancellationPending. Copy then returns normally, so
                // bw_RunWorkerCompleted picks the cancelled message from the cancel field, not
                // from e.Cancelled.
                bw.CancelAsync();
                return;
            }
        }
    }

    private void listView1_mnuDetails_Click(object sender, EventArgs e) {
        listView1.View = View.Details;
    }

    private void listView1_mnuSmallIcons_Click(object sender, EventArgs e) {
        listView1.View = View.SmallIcon;
        // Small-icon view uses the same list as the tree's images.
        listView1.SmallImageList = imageList1;
    }

    private void listView1_mnuLargeIcons_Click(object sender, EventArgs e) {
        listView1.View = View.LargeIcon;
    }

    private void listView1_mnuList_Click(object sender, EventArgs e) {
        listView1.View = View.List;
    }

    private void listView1_mnuTile_Click(object sender, EventArgs e) {
        listView1.View = View.Tile;
    }
    
    /*
     * This method handles the navigation side of the tree view. If a new node is selected
     * on the tree view, and the node is not a symbolic link, the method then populates
     * the listview on the right with the appropriate files from that specific tree node.
     */
    private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e){
        // Handles clicks from any mouse button. The list is cleared and path becomes the node's
        // FullPath, which later copies use as their source directory.
        TreeNode newSelected = e.Node;
        ListViewItem item;
        listView1.Items.Clear();
        path = "";
            path = newSelected.FullPath;
            TreeNode subDirNode;
            DirectoryInfo dir= new DirectoryInfo(GlobalVariables.LinkedVSCLocation + "\\vsc" + vsc + "\\" + path);

            // A folder whose attributes include ReparsePoint is not expanded or listed and leaves
            // the list empty, except the root, which is always listed.
            if (!(dir.Attributes.ToString().Contains("ReparsePoint")) || newSelected == treeView1.Nodes[0]){
            try {
                foreach (DirectoryInfo subDir in dir.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly)) {
                    subDirNode = new TreeNode(subDir.Name);
                    // Children are added only while the node has fewer children than the folder
                    // has subfolders. For example, if a node already holds 3 children for 3
                    // subfolders, nothing is added, so clicking the node again does not duplicate
                    // entries.
                    if (newSelected.Nodes.Count < dir.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly).Length){
                        newSelected.Nodes.Add(subDirNode);
                    }
                    subDirNode.ImageKey = "folder";
                }
            item = null;
            // Builds the same row layout as PopulateFirstListView: directories first with image 0,
            // then files with image 1.
            foreach (DirectoryInfo sd in dir.GetDirectories()) {
                item = new ListViewItem(sd.Name, 0);
                ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[]
                { new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""),
                new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""),
                new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, "")};
                item.SubItems.AddRange(subItems);
                
                item.SubItems[0].Text = sd.Name;
                item.SubItems[1].Text = "Directory";
                item.SubItems[2].Text = "";
                item.SubItems[3].Text = sd.CreationTime.ToString();
                item.SubItems[4].Text = sd.LastWriteTime.ToString();
                item.SubItems[5].Text = sd.LastAccessTime.ToString();
               
                listView1.Items.Add(item);
                item.ImageIndex = 0;
            }
                foreach (FileInfo file in dir.GetFiles()) {
                    item = new ListViewItem(file.Name, 1);
                    ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[]
                        { new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""),
                        new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""),
                        new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, "")};
                    item.SubItems.AddRange(subItems);
                
                        item.SubItems[0].Text = file.Name;
                        item.SubItems[1].Text = "File";
                        item.SubItems[2].Text = file.Length.ToString();
                        item.SubItems[3].Text = file.CreationTime.ToString();
                        item.SubItems[4].Text = file.LastWriteTime.ToString();
                        item.SubItems[5].Text = file.LastAccessTime.ToString();


                    listView1.Items.Add(item);
                    item.ImageIndex = 1;
                }
                } catch (Exception error) {
                    // An error shows a warning and leaves any rows already added in the list.
                    MessageBox.Show(error.Message, "VSC Toolset", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            // Columns are resized to their headers after every click, including when a
            // reparse-point folder was skipped.
            listView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
    }

    /*
     * This method allows the user to select a new folder by double clicking in the 
     * listview on the right side of the window. Then, it determines what tree node is
     * that new folder, while skipping symbolic links, and then displays the files 
     * in that folder in the list view.
     */
    private void listView1_MouseDoubleClick(object sender, MouseEventArgs e) {
        //This event deals with double clicking a folder in the listview.
        ListViewItem newSelected = new ListViewItem();
        ListViewItem item;
        TreeNode currentNode;
        // Only a single selected directory row (image 0) opens; a file or a multiple selection is
        // ignored.
        if ((listView1.SelectedItems.Count == 1) && (listView1.SelectedItems[0].ImageIndex == 0)) {
            newSelected = listView1.SelectedItems[0];
            currentNode = new TreeNode(treeView1.SelectedNode.FullPath);
            // path is empty only before any navigation. In that case it starts from the selected
            // tree node, which is the root "\" after the first fill.
            if (path == "") {
                path = treeView1.SelectedNode.FullPath;
            }
        
            // Each double-click appends one folder name, so opening Windows and then System32
            // gives "\\Windows\System32". The tree selection stays where it was.
            path = path + "\\" + newSelected.Text;
            listView1.Items.Clear();
            TreeNode subDirNode;
            DirectoryInfo dir = new DirectoryInfo(GlobalVariables.LinkedVSCLocation + "\\vsc" + vsc + "\\" + path);
            // The reparse check has no exception for the root here. path has already been extended
            // before this test.
            if (!(dir.Attributes.ToString().Contains("ReparsePoint"))){
            try {
                
            foreach (DirectoryInfo subDir in dir.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly)) {
                    subDirNode = new TreeNode(subDir.Name);
                    if (currentNode.Nodes.Count < dir.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly).Length){
                        currentNode.Nodes.Add(subDirNode);
                    }
                    subDirNode.ImageKey = "folder";
                }
            item = null;
            foreach (DirectoryInfo sd in dir.GetDirectories()) {
                item = new ListViewItem(sd.Name, 0);
                ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[]
                { new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""),
                new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""),
                new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, "")};
                item.SubItems.AddRange(subItems);
                
                item.SubItems[0].Text = sd.Name;
                item.SubItems[1].Text = "Directory";
                item.SubItems[2].Text = "";
                item.SubItems[3].Text = sd.CreationTime.ToString();
                item.SubItems[4].Text = sd.LastWriteTime.ToString();
                item.SubItems[5].Text = sd.LastAccessTime.ToString();
               
                listView1.Items.Add(item);
                item.ImageIndex = 0;
            }
            foreach (FileInfo file in dir.GetFiles()) {
                item = new ListViewItem(file.Name, 1);
                ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[]
                    { new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""),
                    new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, ""),
                    new ListViewItem.ListViewSubItem(item, ""), new ListViewItem.ListViewSubItem(item, "")};
                item.SubItems.AddRange(subItems);
                
                    item.SubItems[0].Text = file.Name;
                    item.SubItems[1].Text = "File";
                    item.SubItems[2].Text = file.Length.ToString();
                    item.SubItems[3].Text = file.CreationTime.ToString();
                    item.SubItems[4].Text = file.LastWriteTime.ToString();
                    item.SubItems[5].Text = file.LastAccessTime.ToString();


                listView1.Items.Add(item);
                item.ImageIndex = 1;
            }
            } catch (Exception error) {
                MessageBox.Show(error.Message, "VSC Toolset", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
            // Resizes the columns only after a directory row was opened.
            listView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }
    }
    private void exitToolStripMenuItem_Click(object sender, EventArgs e) {
        // Closes the form.
        this.Close();
    }
    
    private void cancelButton_Click(object sender, EventArgs e) {
        // Only sets the flag and the label. Copy sees the flag before its next launch, and the
        // script that is currently running finishes first.
        cancel = true;
        this.label1.Text = "Cancelling, please wait...";
    }

    protected override void Dispose(bool disposing)
    {
      // components owns the two image lists and the notify icon, so disposing it releases them
      // together.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The constructor calls this first, since all of its wiring assumes these controls and image
    /// lists exist.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSystemView));
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.treeView1 = new System.Windows.Forms.TreeView();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.cancelButton = new System.Windows.Forms.Button();
      this.progressBar = new System.Windows.Forms.ProgressBar();
      this.label1 = new System.Windows.Forms.Label();
      this.listView1 = new System.Windows.Forms.ListView();
      this.FileName = new System.Windows.Forms.ColumnHeader();
      this.Type = new System.Windows.Forms.ColumnHeader();
      this.Size = new System.Windows.Forms.ColumnHeader();
      this.Creation = new System.Windows.Forms.ColumnHeader();
      this.LastModified = new System.Windows.Forms.ColumnHeader();
      this.Accessed = new System.Windows.Forms.ColumnHeader();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.imageList2 = new System.Windows.Forms.ImageList(this.components);
      this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
      this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.treeView1);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.groupBox1);
      this.splitContainer1.Panel2.Controls.Add(this.listView1);
      this.splitContainer1.Size = new System.Drawing.Size(723, 538);
      this.splitContainer1.SplitterDistance = 241;
      this.splitContainer1.TabIndex = 0;
      // 
      // treeView1
      // 
      this.treeView1.BackColor = System.Drawing.SystemColors.Window;
      this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.treeView1.Location = new System.Drawing.Point(0, 0);
      this.treeView1.Name = "treeView1";
      this.treeView1.Size = new System.Drawing.Size(241, 538);
      this.treeView1.TabIndex = 0;
      // 
      // groupBox1
      // 
      this.groupBox1.BackColor = System.Drawing.SystemColors.ControlLight;
      this.groupBox1.Controls.Add(this.cancelButton);
      this.groupBox1.Controls.Add(this.progressBar);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.groupBox1.Location = new System.Drawing.Point(128, 218);
      this.groupBox1.Margin = new System.Windows.Forms.Padding(0);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(222, 94);
      this.groupBox1.TabIndex = 2;
      this.groupBox1.TabStop = false;
      // 
      // cancelButton
      // 
      this.cancelButton.Location = new System.Drawing.Point(56, 59);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(113, 23);
      this.cancelButton.TabIndex = 2;
      this.cancelButton.Text = "Cancel";
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
      // 
      // progressBar
      // 
      this.progressBar.BackColor = System.Drawing.SystemColors.Control;
      this.progressBar.Location = new System.Drawing.Point(6, 35);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(210, 18);
      this.progressBar.TabIndex = 1;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.BackColor = System.Drawing.SystemColors.Control;
      this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(43, 16);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(141, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Copying Files, Please Wait...";
      // 
      // listView1
      // 
      this.listView1.BackColor = System.Drawing.SystemColors.Window;
      this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.FileName,
            this.Type,
            this.Size,
            this.Creation,
            this.LastModified,
            this.Accessed});
      this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listView1.LargeImageList = this.imageList1;
      this.listView1.Location = new System.Drawing.Point(0, 0);
      this.listView1.Name = "listView1";
      this.listView1.Size = new System.Drawing.Size(478, 538);
      this.listView1.TabIndex = 0;
      this.listView1.UseCompatibleStateImageBehavior = false;
      this.listView1.View = System.Windows.Forms.View.Details;
      // 
      // FileName
      // 
      this.FileName.Text = "Name";
      this.FileName.Width = 114;
      // 
      // Type
      // 
      this.Type.DisplayIndex = 4;
      this.Type.Text = "Type";
      this.Type.Width = 65;
      // 
      // Size
      // 
      this.Size.DisplayIndex = 5;
      this.Size.Text = "Size";
      // 
      // Creation
      // 
      this.Creation.DisplayIndex = 1;
      this.Creation.Text = "Created";
      this.Creation.Width = 96;
      // 
      // LastModified
      // 
      this.LastModified.DisplayIndex = 2;
      this.LastModified.Text = "Modified";
      this.LastModified.Width = 94;
      // 
      // Accessed
      // 
      this.Accessed.DisplayIndex = 3;
      this.Accessed.Text = "Accessed";
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList1.Images.SetKeyName(0, "folder.ico");
      this.imageList1.Images.SetKeyName(1, "document.ico");
      // 
      // imageList2
      // 
      this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
      this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList2.Images.SetKeyName(0, "folder.ico");
      this.imageList2.Images.SetKeyName(1, "document.ico");
      // 
      // notifyIcon1
      // 
      this.notifyIcon1.Text = "notifyIcon1";
      this.notifyIcon1.Visible = true;
      // 
      // FileSystemView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(723, 538);
      this.Controls.Add(this.splitContainer1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "FileSystemView";
      this.Text = "File System View: ";
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);

    }
  }
}
