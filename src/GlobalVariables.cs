namespace VSCToolset {
  public static class GlobalVariables {
    // The folder under which VSCToolset_Output\RobocopyLogs is made.
    public static string SaveLocation = System.Environment.CurrentDirectory;
  }
}
