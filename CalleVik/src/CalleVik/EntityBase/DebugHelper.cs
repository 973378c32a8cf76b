/*
 * Appends UTC-stamped debug lines to the file named by the EntityBaseDebugLocation app setting.
 */
namespace CalleVik.EntityBase
{
  using System;
  using System.Configuration;
  using System.IO;

  public static class DebugHelper
  {
    public static void Write(string info)
    {
      string output = ConfigurationManager.AppSettings["EntityBaseDebugLocation"];
      // Logging is off unless that file exists, and write failures are ignored.
      if (output != null && File.Exists(output)) {
        try {
          File.AppendAllText(output, DateTime.UtcNow.ToString("u") + ": " + info + "\n");
        }
        catch { }
      }
    }
  }
}
