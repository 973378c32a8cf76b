/*
 * Checks DebuggerWriter in two ways. The first compiles a small program against the library into a
 * temporary folder, launches it under the Mono soft debugger with user-log events enabled, and
 * collects each logged level, category and message until the debuggee dies or disconnects. The
 * second checks argument validation and the writer's UTF-16 little-endian encoding without a
 * preamble, and it checks that every write overload throws once the writer is disposed.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.CSharp;
using Mono.Debugger.Soft;
using Tortara.Diagnostics;
using Xunit;

namespace Tests
{
  public class DebuggerWriterTests
  {
    // The tiny program that writes through a DebuggerWriter under the soft debugger.
    const string Program = @"class Program { static void Main() {
      var writer = new Tortara.Diagnostics.DebuggerWriter(3, ""cat"");
      writer.Write(""text""); writer.Write('c'); writer.Write(""abcdef"".ToCharArray(), 1, 3);
      writer.Write((string) null); writer.Write(""end"");
      new Tortara.Diagnostics.DebuggerWriter().Write(""plain"");
    } }";

    [Fact]
    public void T1_DebuggerWriter()
    {
      // A new folder for each run, so the copied library and program.exe cannot clash with files
      // from an earlier run.
      string folder = Path.Combine(Path.GetTempPath(), "debuggee-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      string library = typeof(DebuggerWriter).Assembly.Location;
      // The library is copied next to program.exe so the debuggee can load it from its own folder.
      File.Copy(library, Path.Combine(folder, Path.GetFileName(library)));
      CompilerParameters options = new CompilerParameters(new[] { library }, Path.Combine(folder, "program.exe")) { GenerateExecutable = true };
      CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, Program);
      Assert.Empty(built.Errors);

      VirtualMachine vm = VirtualMachineManager.Launch(new[] { options.OutputAssembly }, new LaunchOptions());
      // UserLog events are requested before the first Resume, so no log call from Main is missed.
      vm.EnableEvents(EventType.UserLog);
      vm.Resume();
      List<string> logged = new List<string>();
      // Each event set is read in turn. The VM is resumed only while it is still running and only
      // when the set's policy suspended threads.
      for (bool running = true; running; ) {
        EventSet events = vm.GetNextEventSet();
        foreach (Event e in events.Events) {
          UserLogEvent log = e as UserLogEvent;
          if (log != null)
            logged.Add(log.Level + "|" + log.Category + "|" + log.Message);
          // The &= keeps running false for the rest of the set once a death or disconnect event
          // has been seen.
          running &= !(e is VMDeathEvent || e is VMDisconnectEvent);
        }
        if (running && events.SuspendPolicy != SuspendPolicy.None)
          vm.Resume();
      }
      // Expected trace: the writer with level 3 and category cat logs text, then c, then chars 1
      // to 3 of abcdef, which are bcd. The null string write logs nothing. The parameterless
      // writer logs plain at level 0 under Debugger.DefaultCategory.
      Assert.Equal(new[] { "3|cat|text", "3|cat|c", "3|cat|bcd", "3|cat|end", "0|" + Debugger.DefaultCategory + "|plain" }, logged);
    }

    [Fact]
    public void ErrorPathsAndEncoding()
    {
      DebuggerWriter writer = new DebuggerWriter();
      // A null buffer, a negative index or a negative count must be rejected. So must a range past
      // the end: index 1 plus count 2 exceeds length 2 and gives ArgumentException.
      Assert.Throws<ArgumentNullException>(() => writer.Write(null, 0, 0));
      Assert.Throws<ArgumentOutOfRangeException>(() => writer.Write(new char[2], -1, 1));
      Assert.Throws<ArgumentOutOfRangeException>(() => writer.Write(new char[2], 0, -1));
      Assert.Throws<ArgumentException>(() => writer.Write(new char[2], 1, 2));

      // No byte order mark is expected, and A must encode as 0x41 then 0x00, which is
      // little-endian UTF-16.
      UnicodeEncoding encoding = Assert.IsType<UnicodeEncoding>(writer.Encoding);
      Assert.Empty(encoding.GetPreamble());
      Assert.Equal(new byte[] { 0x41, 0 }, encoding.GetBytes("A"));

      // After Dispose, every overload must throw ObjectDisposedException, including the null
      // string write that logs nothing while the writer is open.
      writer.Dispose();
      Assert.Throws<ObjectDisposedException>(() => writer.Write('c'));
      Assert.Throws<ObjectDisposedException>(() => writer.Write("text"));
      Assert.Throws<ObjectDisposedException>(() => writer.Write((string) null));
      Assert.Throws<ObjectDisposedException>(() => writer.Write(new char[2], 0, 1));
    }
  }
}
