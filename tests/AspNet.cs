using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using MapControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  /// <summary>
  /// A real ASP.NET application domain over the site folder: pages are requested through
  /// HttpRuntime, and jobs run inside it in a request context with session state.
  /// </summary>
  public class AspNet : MarshalByRefObject
  {
    public static readonly string Site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site");
    static AspNet host;
    static Action<GMapControl> hook;

    public static AspNet Host
    {
      get
      {
        if (host == null) {
          Directory.CreateDirectory(Path.Combine(Site, "bin"));
          foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            File.Copy(dll, Path.Combine(Site, "bin", Path.GetFileName(dll)), true);
          File.Delete(Path.Combine(Site, "shop.db"));
          File.WriteAllText(Path.Combine(Site, "Web.config"), "<configuration><appSettings><add key='EntityBaseDebugLocation' value='"
            + Path.Combine(Site, "debug.log") + "'/></appSettings><connectionStrings><add name='Shop' connectionString='Data Source="
            + Path.Combine(Site, "shop.db") + "'/></connectionStrings><system.web><customErrors mode='Off'/></system.web></configuration>");
          host = (AspNet) ApplicationHost.CreateApplicationHost(typeof(AspNet), "/", Site);
        }
        return host;
      }
    }

    /// <summary>Requests a page; its Page_Load hands its Map1 to <paramref name="map"/>.</summary>
    public static string Get(string page, Action<GMapControl> map)
    {
      return Host.Request(page, map);
    }

    /// <summary>Runs a job in a request with a new session; fails the test with what it threw.</summary>
    public static void Run(Action job)
    {
      string error = Host.Invoke(job);
      Assert.True(error == null, error);
    }

    public string Request(string page, Action<GMapControl> map)
    {
      hook = map;
      StringWriter output = new StringWriter();
      HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", output));
      return output.ToString();
    }

    public string Invoke(Action job)
    {
      HttpContext context = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
      SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("session",
        new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseUri, SessionStateMode.InProc, false));
      HttpContext.Current = context;
      try {
        job();
        return null;
      }
      catch (Exception e) {
        return e.ToString();
      }
      finally {
        HttpContext.Current = null;
      }
    }

    /// <summary>Called by the pages' Page_Load.</summary>
    public static void Hook(GMapControl map)
    {
      if (hook != null)
        hook(map);
    }

    public override object InitializeLifetimeService()
    {
      return null;
    }
  }
}
