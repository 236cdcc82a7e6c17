using System.Reflection;
using System.Windows.Forms;
using Xunit;

// GlobalVariables and the current directory are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VSCToolset.Tests {
  public class FileSystemViewTests {
    static T Field<T>(FileSystemView view, string name) {
      return (T)typeof(FileSystemView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
    }

    [Fact]
    public void OpeningWithoutLinkedFolderShowsTitleAndEmptyView() {
      using (FileSystemView view = new FileSystemView("2", "VSC2: X")) {
        Assert.Equal("ShadowCopy2 (X)", view.Text);
        Assert.Equal("ShadowCopy2 (X)", view.vscDate);
        Assert.Empty(Field<TreeView>(view, "treeView1").Nodes);
        Assert.Empty(Field<ListView>(view, "listView1").Items);
        Assert.False(view.Visible);
      }
    }
  }
}
