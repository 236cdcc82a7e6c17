using System;
using System.Windows.Forms;

namespace VSCToolset {
  static class Program {
    /*
     * Opens the view of one shadow copy. args[0] is its number (3 for vsc3) and args[1]
     * its caption, e.g. "VSC3: 12/13/2026 10:00 AM". An optional args[2] is the folder that
     * holds vsc<N> in place of C:\~LinkedVSC.
     */
    [STAThread]
    static void Main(string[] args) {
      if (args.Length > 2)
        GlobalVariables.LinkedVSCLocation = args[2];
      Application.Run(new FileSystemView(args[0], args[1]));
    }
  }
}
