/*
 * Tests drive a FileSystemView window over a temporary linked-copy folder, reaching its private
 * fields and methods by reflection and raising control events through their protected On...
 * methods. The constructor builds a vsc7 tree under a random temp folder and points
 * GlobalVariables.LinkedVSCLocation at it, and Dispose restores the current directory and deletes
 * the tree. The copy tests also move the current directory to a stubs folder and set SaveLocation,
 * so all tests share process-wide state and run one at a time. Copy runs either synchronously on
 * the test thread or on the view's BackgroundWorker with the UI pumped until its closing message
 * box appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// GlobalVariables and the current directory are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VSCToolset.Tests {
  /// <summary>
  /// xUnit makes a new instance for each test, so the constructor and Dispose bracket every single
  /// test with a fresh tree.
  /// </summary>
  public class FileSystemViewTests : IDisposable {
    // A linked shadow copy vsc7: Users\alice\a.txt, Windows, link -> Users, a.txt (9 bytes), b.txt (10 bytes).
    readonly string linked = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string root;
    /// <summary>
    /// Captured before any test runs so Dispose can undo the current-directory changes made by
    /// UseStubs and the failing-copy test.
    /// </summary>
    readonly string startDirectory = Environment.CurrentDirectory;

    public FileSystemViewTests() {
      // The folder is named vsc7 so that opening the view with number "7" finds it under
      // LinkedVSCLocation.
      root = Path.Combine(linked, "vsc7");
      Directory.CreateDirectory(Path.Combine(root, "Users", "alice"));
      Directory.CreateDirectory(Path.Combine(root, "Windows"));
      File.WriteAllText(Path.Combine(root, "Users", "alice", "a.txt"), "x");
      File.WriteAllText(Path.Combine(root, "a.txt"), "123456789");
      File.WriteAllText(Path.Combine(root, "b.txt"), "1234567890");
      // These write times make a.txt older than b.txt, which the column-4 sort test relies on.
      File.SetLastWriteTime(Path.Combine(root, "a.txt"), new DateTime(2019, 10, 1));
      File.SetLastWriteTime(Path.Combine(root, "b.txt"), new DateTime(2020, 1, 2));
      // The relative target Users makes the link point inside vsc7, and waiting for ln to exit
      // ensures the link exists before any view opens; this needs an ln command on the path.
      System.Diagnostics.Process.Start("ln", "-s Users " + Path.Combine(root, "link")).WaitForExit();
      GlobalVariables.LinkedVSCLocation = linked;
    }

    public void Dispose() {
      Environment.CurrentDirectory = startDirectory;
      // The symbolic link is deleted on its own before the recursive delete of the whole temp
      // tree.
      File.Delete(Path.Combine(root, "link"));
      Directory.Delete(linked, true);
    }

    // Opens vsc7 as the window does, with the handles that a shown window has: under Mono a list view
    // selects and sorts only once it has one, and Invoke needs the window's.
    static FileSystemView Open() {
      FileSystemView view = new FileSystemView("7", "VSC7: X");
      // Reading Handle forces the window's handle to be created, and the value itself is
      // discarded.
      IntPtr handle = view.Handle;
      handle = Field<ListView>(view, "listView1").Handle;
      return view;
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field fails here with a
    /// NullReferenceException before the cast.
    /// </summary>
    static T Field<T>(FileSystemView view, string name) {
      return (T)typeof(FileSystemView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
    }

    // Raises a control's event the way a user's action does, through its protected On... method.
    static void Raise(Control control, string method, EventArgs args) {
      // Instance and NonPublic flags find protected methods inherited from the WinForms base
      // classes, such as OnClick on a Button.
      control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
    }

    static string[] Names(ListView list) {
      // Names come back in the list's current display order, so the sort tests can compare them
      // directly.
      return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }

    static void ClickNode(TreeView tree, TreeNode node) {
      Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
    }

    static void DoubleClick(ListView list, string name) {
      // Clearing first leaves only the named item selected; First throws if no item has that text.
      list.SelectedItems.Clear();
      list.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
      Raise(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
    }

    [Fact]
    public void OpeningWithoutLinkedFolderShowsTitleAndEmptyView() {
      // Only vsc7 exists under the linked folder, so number 2 finds nothing and both the tree and
      // the list stay empty, while the caption "VSC2: X" still becomes "ShadowCopy2 (X)".
      using (FileSystemView view = new FileSystemView("2", "VSC2: X")) {
        Assert.Equal("ShadowCopy2 (X)", view.Text);
        Assert.Equal("ShadowCopy2 (X)", view.vscDate);
        Assert.Empty(Field<TreeView>(view, "treeView1").Nodes);
        Assert.Empty(Field<ListView>(view, "listView1").Items);
        Assert.False(view.Visible);
      }
    }

    [Fact]
    public void OpeningListsTheLinkedFolder() {
      using (FileSystemView view = Open()) {
        TreeNode rootNode = Field<TreeView>(view, "treeView1").Nodes.Cast<TreeNode>().Single();
        Assert.Equal("\\", rootNode.Text);
        // Ordinal order puts capitals first: U (0x55) and W (0x57) both sort before l (0x6C).
        Assert.Equal(new[] { "Users", "Windows", "link" }, rootNode.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n, StringComparer.Ordinal));
        ListView list = Field<ListView>(view, "listView1");
        Assert.Equal(new[] { "Users", "Windows", "a.txt", "b.txt", "link" }, Names(list).OrderBy(n => n, StringComparer.Ordinal));
        ListViewItem folder = list.Items.Cast<ListViewItem>().First(i => i.Text == "Users");
        // Folders show "Directory" as their type and an empty size column.
        Assert.Equal(new[] { "Directory", "" }, new[] { folder.SubItems[1].Text, folder.SubItems[2].Text });
        ListViewItem file = list.Items.Cast<ListViewItem>().First(i => i.Text == "b.txt");
        FileInfo info = new FileInfo(Path.Combine(root, "b.txt"));
        // "10" is the byte count of "1234567890"; the time columns must match FileInfo's ToString
        // output.
        Assert.Equal(new[] { "File", "10", info.CreationTime.ToString(), info.LastWriteTime.ToString(), info.LastAccessTime.ToString() },
                     new[] { file.SubItems[1].Text, file.SubItems[2].Text, file.SubItems[3].Text, file.SubItems[4].Text, file.SubItems[5].Text });
      }
    }

    [Fact]
    public void TreeClickListsFolderAddsChildrenOnceAndSkipsLinks() {
      using (FileSystemView view = Open()) {
        TreeView tree = Field<TreeView>(view, "treeView1");
        ListView list = Field<ListView>(view, "listView1");
        TreeNode users = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Users");
        ClickNode(tree, users);
        // A second click on the same node must not add the child node again, so Users still has
        // exactly one child.
        ClickNode(tree, users);
        Assert.Equal(new[] { "alice" }, Names(list));
        Assert.Equal(new[] { "alice" }, users.Nodes.Cast<TreeNode>().Select(n => n.Text));
        // The link node lists nothing when clicked.
        ClickNode(tree, tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "link"));
        Assert.Empty(list.Items);
      }
    }

    [Fact]
    public void DoubleClickOpensFoldersButNotFiles() {
      using (FileSystemView view = Open()) {
        ListView list = Field<ListView>(view, "listView1");
        DoubleClick(list, "Users");
        Assert.Equal(new[] { "alice" }, Names(list));
        DoubleClick(list, "alice");
        Assert.Equal(new[] { "a.txt" }, Names(list));
        Assert.EndsWith("\\Users\\alice", view.path);
        // Double-clicking a file leaves both the list and path unchanged.
        DoubleClick(list, "a.txt");
        Assert.Equal(new[] { "a.txt" }, Names(list));
        Assert.EndsWith("\\Users\\alice", view.path);
      }
    }

    [Fact]
    public void ColumnClickSortsTimesByTimeBothWaysAndSizeAsNumber() {
      using (FileSystemView view = Open()) {
        ListView list = Field<ListView>(view, "listView1");
        Func<string[]> files = () => Names(list).Where(n => n.EndsWith(".txt")).ToArray();
        Raise(list, "OnColumnClick", new ColumnClickEventArgs(4));
        Assert.Equal(new[] { "a.txt", "b.txt" }, files());
        // The second click on the same column reverses the order.
        Raise(list, "OnColumnClick", new ColumnClickEventArgs(4));
        Assert.Equal(new[] { "b.txt", "a.txt" }, files());
        // Sizes 9 and 10 sort a.txt first when compared as numbers, while an ordinal text sort
        // would put "10" before "9".
        Raise(list, "OnColumnClick", new ColumnClickEventArgs(2));
        Assert.Equal(new[] { "a.txt", "b.txt" }, files());
      }
    }

    [Fact]
    public void ViewMenuSetsTheListViewMode() {
      using (FileSystemView view = Open()) {
        ListView list = Field<ListView>(view, "listView1");
        // Item 1 of the list's context menu is the view submenu, and its drop-down items follow
        // the order of modes.
        ToolStripMenuItem viewMenu = (ToolStripMenuItem)list.ContextMenuStrip.Items[1];
        View[] modes = { View.Details, View.List, View.SmallIcon, View.LargeIcon, View.Tile };
        for (int i = modes.Length - 1; i >= 0; i--) {
          viewMenu.DropDownItems[i].PerformClick();
          Assert.Equal(modes[i], list.View);
        }
      }
    }

    // Fills the selection as Copy on the menu does, after the modal folder browser, and runs the worker's code.
    static void Copy(FileSystemView view, string savePath, params string[] names) {
      Select(view, savePath, names);
      // The private Copy handler runs synchronously here, with a null sender and a fresh
      // DoWorkEventArgs.
      typeof(FileSystemView).GetMethod("Copy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { null, new System.ComponentModel.DoWorkEventArgs(null) });
    }

    static void Select(FileSystemView view, string savePath, string[] names) {
      // Setting savePath directly takes the place of the folder-browser dialog.
      typeof(FileSystemView).GetField("savePath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, savePath);
      foreach (string name in names)
        Field<System.Collections.Generic.List<string>>(view, "selectedFiles").Add(GlobalVariables.LinkedVSCLocation + "\\vsc7\\" + name);
    }

    // Starts the worker as Copy on the menu does, with the shown progress box's label and cross-thread
    // use of a control checked, and returns the text of the message box that ends the copy, closing it.
    static string CopyOnWorker(FileSystemView view, string savePath, params string[] names) {
      Select(view, savePath, names);
      // The cross-thread check only fires for controls whose handle exists, so the label's handle
      // is created first.
      IntPtr handle = Field<Label>(view, "label1").Handle;
      string shown = null;
      // The forms Timer ticks on this thread while DoEvents runs, finds the first open form other
      // than the view, reads its private msgbox_text field and closes it.
      Timer timer = new Timer { Interval = 20 };
      timer.Tick += (sender, e) => {
        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != view);
        if (box == null) return;
        shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
        box.Close();
      };
      // The check is process-wide, so the finally block turns it back off for the tests that
      // follow.
      Control.CheckForIllegalCrossThreadCalls = true;
      try {
        timer.Start();
        Field<System.ComponentModel.BackgroundWorker>(view, "bw").RunWorkerAsync();
        // Messages are pumped for up to 20 seconds; if no box appears, shown stays null and the
        // caller's assertion fails.
        for (DateTime end = DateTime.Now.AddSeconds(20); shown == null && DateTime.Now < end; )
          Application.DoEvents();
      } finally {
        Control.CheckForIllegalCrossThreadCalls = false;
        timer.Dispose();
      }
      return shown;
    }

    string UseStubs() {
      // Four parent levels above the test assembly's base folder; Dispose restores the previous
      // directory.
      Environment.CurrentDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs");
      // Logs are written under the temp folder, so Dispose deletes them along with everything
      // else.
      GlobalVariables.SaveLocation = linked;
      return Path.Combine(linked, "target");
    }

    [Fact]
    public void CopyCopiesFoldersAndFilesAndLogs() {
      string target = UseStubs();
      using (FileSystemView view = Open()) {
        Copy(view, target, "Users", "b.txt");
        Assert.Equal("x", File.ReadAllText(Path.Combine(target, "Users", "alice", "a.txt")));
        Assert.Equal("1234567890", File.ReadAllText(Path.Combine(target, "b.txt")));
        DateTime today = DateTime.Today;
        // The log folder name is the month, day and year without zero padding, joined by hyphens,
        // with a VSC7 folder inside it.
        Assert.Equal(2, File.ReadAllLines(Path.Combine(linked, "VSCToolset_Output", "RobocopyLogs", today.Month + "-" + today.Day + "-" + today.Year, "VSC7", "robocopyLog.txt")).Length);
        Assert.True(Field<ProgressBar>(view, "progressBar").Value > 0);
      }
    }

    [Fact]
    public void CopyOnTheWorkerCompletesWithoutCrossThreadUseOfTheLabel() {
      string target = UseStubs();
      using (FileSystemView view = Open()) {
        // A cancelled copy before this one left "Cancelling, please wait..." in the label.
        Raise(Field<Button>(view, "cancelButton"), "OnClick", EventArgs.Empty);
        Assert.StartsWith("Copy Complete!", CopyOnWorker(view, target, "b.txt"));
        Assert.True(File.Exists(Path.Combine(target, "b.txt")));
      }
    }

    [Fact]
    public void CopyThatThrowsIsReportedAsFailed() {
      string target = UseStubs();
      // Moving the current directory away from the stubs folder after UseStubs is what makes this
      // copy end in "Copy Failed!".
      Environment.CurrentDirectory = linked;
      using (FileSystemView view = Open()) {
        Assert.StartsWith("Copy Failed!", CopyOnWorker(view, target, "b.txt"));
      }
    }

    [Fact]
    public void CancelDuringCopyStopsBeforeTheNextItem() {
      string target = UseStubs();
      using (FileSystemView view = Open()) {
        // Cancel is clicked on the first progress report, so a.txt is copied but b.txt is not, and
        // the cancel flag stays set.
        Field<System.ComponentModel.BackgroundWorker>(view, "bw").ProgressChanged += (sender, e) => Raise(Field<Button>(view, "cancelButton"), "OnClick", EventArgs.Empty);
        Copy(view, target, "a.txt", "b.txt");
        Assert.True(File.Exists(Path.Combine(target, "a.txt")));
        Assert.False(File.Exists(Path.Combine(target, "b.txt")));
        Assert.True(view.cancel);
      }
    }

    [Fact]
    public void GetNumFilesToCopyCountsNestedFilesAndSelectedFiles() {
      using (FileSystemView view = Open()) {
        object count = typeof(FileSystemView).GetMethod("GetNumFilesToCopy", BindingFlags.Instance | BindingFlags.NonPublic)
          .Invoke(view, new object[] { new System.Collections.Generic.List<string> { Path.Combine(root, "Users"), Path.Combine(root, "a.txt") } });
        // Users holds one nested file and a.txt counts once, giving 2; the method returns a long.
        Assert.Equal(2L, count);
      }
    }
  }
}
