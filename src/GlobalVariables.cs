namespace VSCToolset {
  public static class GlobalVariables {
    // The folder under which VSCToolset_Output\RobocopyLogs is made.
    public static string SaveLocation = System.Environment.CurrentDirectory;
    // The folder that holds each shadow copy linked as vsc<N>.
    public static string LinkedVSCLocation = "C:\\~LinkedVSC";
  }
}
