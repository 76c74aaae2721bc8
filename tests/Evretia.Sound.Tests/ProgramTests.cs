/*
 * Runs the entry point of the assembly holding FilterTests, with HttpClient's default proxy set to
 * a local listener that answers a single request with an XHTML page. The tests pass when Main
 * finishes for a non-empty div and when it throws a plain Exception for an empty one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Evretia.Sound.Tests
{
    public class ProgramTests
    {
        // Answers one request as the HTTP proxy that the program reaches, with a page whose div
        // holds the given text, while the program's Main runs.
        private static void RunMainAgainstPage(string divText)
        {
            // Port 0 lets the system choose a free port, read back on the next line for the proxy
            // address.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Task serve = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                using (StreamWriter writer = new StreamWriter(client.GetStream()))
                {
                    // Reads request lines up to the blank line that ends the headers; any body is
                    // left unread.
                    while (reader.ReadLine() != "")
                    {
                    }
                    string page = "<!DOCTYPE html><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Horse</title></head><body><div>" + divText + "</div></body></html>";
                    // Content-Length counts characters, matching the byte count only while the
                    // page text is ASCII.
                    writer.Write("HTTP/1.1 200 OK\r\nContent-Type: application/xhtml+xml\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
                }
            });
            try
            {
                typeof(FilterTests).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                // Stopping the listener ends an accept that is still waiting, so the Wait can
                // return even if Main never connected.
                listener.Stop();
                serve.Wait();
            }
        }

        [Fact]
        public void MainReadsTheTextOfTheFirstDiv()
        {
            RunMainAgainstPage("The horse is a hoofed mammal.");
        }

        [Fact]
        public void MainThrowsWhenTheFirstDivIsEmpty()
        {
            // Invoke wraps what Main throws, and IsType demands exactly Exception, not a subclass.
            TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => RunMainAgainstPage(""));
            Assert.IsType<Exception>(thrown.InnerException);
        }
    }
}
