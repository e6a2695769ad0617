using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeldaVo.Tests
{
    // What the tests share: a report server on this machine that records each request, the folders
    // and registry keys that the program reads, and their cleanup before and after each test.
    public abstract class ProgramTest : IDisposable
    {
        internal static readonly char Sep = Path.DirectorySeparatorChar;
        internal static readonly string CeeFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Sep + "MellaDor" + Sep + "HP Support Framework" + Sep + "cee" + Sep;
        internal static readonly string SupportData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Sep + "MellaDor" + Sep + "HP Support Framework" + Sep;
        internal static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;

        internal readonly List<string> Requests = new List<string>();
        private HttpListener server;

        protected ProgramTest()
        {
            Clean();
            StartServer();
        }

        public void Dispose()
        {
            StopServer();
            Clean();
        }

        internal void StartServer()
        {
            server = new HttpListener();
            server.Prefixes.Add(ReportEngine.ReportServer);
            server.Start();
            server.BeginGetContext(OnRequest, server);
        }

        internal void StopServer()
        {
            server.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListener listener = (HttpListener)result.AsyncState;
            try
            {
                HttpListenerContext context = listener.EndGetContext(result);
                lock (Requests)
                {
                    Requests.Add(context.Request.RawUrl);
                }
                context.Response.Close();
                listener.BeginGetContext(OnRequest, listener);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (HttpListenerException)
            {
            }
        }

        // The query of the only request for that page.
        internal NameValueCollection Report(string page)
        {
            string request = Assert.Single(Requests, r => r.StartsWith("/" + page + "?"));
            return HttpUtility.ParseQueryString(request.Substring(request.IndexOf('?')));
        }

        internal static string WriteCee(string name, string elements)
        {
            Directory.CreateDirectory(CeeFolder);
            File.WriteAllText(CeeFolder + name, "<cee>" + elements + "</cee>");
            return CeeFolder + name;
        }

        internal static string Element(string name, params string[] attributes)
        {
            string xml = "<element name=\"" + name + "\">";
            for (int i = 0; i < attributes.Length; i += 2)
            {
                xml += "<attribute name=\"" + attributes[i] + "\" value=\"" + attributes[i + 1] + "\" />";
            }
            return xml + "</element>";
        }

        internal static void SetMachineValue(string key, string name, string value)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(@"Software\" + CommonUtil.Set64BitPath() + key))
            {
                registryKey.SetValue(name, value);
            }
        }

        private static void Clean()
        {
            foreach (string folder in new[] { CeeFolder, SupportData, CommonUtil.HPSAPath, Path.Combine(ProgramFolder, "EventLogs") })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            foreach (string key in new[] { "MellaDor", "HP", @"Microsoft\Internet Explorer" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + CommonUtil.Set64BitPath() + key, false);
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"Control Panel\International\Geo", false);
        }
    }
}
