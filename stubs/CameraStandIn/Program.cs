// Stand-in for the network camera (a device): it is not the camera's software. It keeps the state the admin tools
// read and write and answers the requests of Common's AdminSetManager and WVHttpManager on 127.0.0.1.
using System;
using System.Threading;

namespace Selnevel.Stubs.CameraStandIn
{
    /// <summary>
    /// Starts the stand-in: CameraStandIn.exe PORT [USER PASSWORD] (the credentials default to admin admin).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            CameraServer server = new CameraServer(port, args.Length > 1 ? args[1] : "admin", args.Length > 2 ? args[2] : "admin");
            server.Start();
            Console.WriteLine("Camera stand-in on http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
