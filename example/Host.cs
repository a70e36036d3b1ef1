// Plays SharePoint's web server for the example: makes an ASP.NET application of this folder, serves one
// request for Default.aspx with the query string given as the argument, and writes the page to standard output.
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

public class Host : MarshalByRefObject
{
    public static void Main(string[] args)
    {
        string folder = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
        Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
        Console.Write(host.Serve(args.Length > 0 ? args[0] : ""));
    }

    public string Serve(string query)
    {
        StringWriter page = new StringWriter();
        HttpRuntime.ProcessRequest(new SimpleWorkerRequest("Default.aspx", query, page));
        return page.ToString();
    }
}
