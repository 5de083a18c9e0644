/*
 * Base class for tests that talk to a CameraServer over loopback. The constructor picks a free
 * port and starts the server with fixed admin credentials, and Dispose stops it, so each test has
 * its own server for its lifetime. Helpers build ConnectionData for that port, open an HTTP
 * manager or an admin session, and wait on BlockingCollection queues that the managers' completion
 * events fill from their own threads.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Stubs.CameraStandIn;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// Starts the camera stand-in on a free port of 127.0.0.1 for each test, with the credentials admin/secret.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        protected readonly CameraServer server;
        private readonly int port;

        protected StandInTest()
        {
            // Completions come on the managers' worker threads, as they do where no UI thread is.
            SynchronizationContext.SetSynchronizationContext(null);
            // Port 0 makes the system choose a free port, and the listener is stopped again so
            // that CameraServer can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.server = new CameraServer(this.port, "admin", "secret");
            this.server.Start();
        }

        public void Dispose()
        {
            this.server.Stop();
        }

        protected ConnectionData Connection(string password = "secret")
        {
            // The array holds an executable name, host:port, user name and password in that order;
            // any password other than secret does not match the server's credentials.
            return new ConnectionData(new[] { "Tool.exe", "127.0.0.1:" + this.port, "admin", password });
        }

        protected static T Next<T>(BlockingCollection<T> results)
        {
            T result;
            // This waits up to 20 seconds for the next completion and fails the test with the
            // message if none arrives.
            Assert.True(results.TryTake(out result, 20000), "no answer from the camera");
            return result;
        }

        protected WVHttpManager OpenCameraServer(BlockingCollection<object> results)
        {
            WVHttpManager http = new WVHttpManager(this.Connection());
            // The handler is attached before the open call so that a fast completion is not
            // missed.
            http.OpenCameraServerCompleted += () => results.Add("open");
            http.OpenCameraServer();
            Assert.Equal("open", Next(results));
            return http;
        }

        /// <summary>
        /// Opens an admin session whose completions all go to results as { code, items, values }.
        /// </summary>
        protected AdminSetManager OpenAdmin(BlockingCollection<object[]> results)
        {
            AdminSetManager admin = new AdminSetManager(this.Connection());
            admin.OpenCompleted += code => results.Add(new object[] { code });
            // All five events share one queue, so a test must take results in the order it issues
            // calls; index 0 of each entry is the code.
            admin.GetCompleted += (code, items, values) => results.Add(new object[] { code, items, values });
            admin.SetCompleted += (code, items, values) => results.Add(new object[] { code, items, values });
            admin.SaveCompleted += code => results.Add(new object[] { code });
            admin.CloseCompleted += code => results.Add(new object[] { code });
            admin.Open();
            Assert.Equal(AdminSetManager.Code.SUCCESS, Next(results)[0]);
            return admin;
        }
    }
}
