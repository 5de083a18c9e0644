using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// Common's AdminSetManager and WVHttpManager against the camera stand-in.
    /// </summary>
    public class CameraConnectionTests : StandInTest
    {
        [Fact]
        public void SecondAdminSessionIsRefusedUntilTheFirstIsClosedByForce()
        {
            AdminSetManager first = new AdminSetManager(this.Connection());
            AdminSetManager second = new AdminSetManager(this.Connection());
            // OpenCompleted and CloseCompleted of both managers share this one queue, so each Next
            // below takes the result of the call just before it.
            BlockingCollection<AdminSetManager.Code> results = new BlockingCollection<AdminSetManager.Code>();
            first.OpenCompleted += results.Add;
            second.OpenCompleted += results.Add;
            second.CloseCompleted += results.Add;
            BlockingCollection<object[]> firstGet = new BlockingCollection<object[]>();
            // Only the code and the values are kept, since a refused Get is expected to report
            // null values.
            first.GetCompleted += (code, items, values) => firstGet.Add(new object[] { code, values });

            first.Open();
            Assert.Equal(AdminSetManager.Code.Normal, Next(results));
            // Closing at exit without a session of its own leaves the other terminal's session alone.
            second.Close(true);
            second.Open();
            Assert.Equal(AdminSetManager.Code.Conflict, Next(results));
            second.Close();
            Assert.Equal(AdminSetManager.Code.Normal, Next(results));
            second.Open();
            Assert.Equal(AdminSetManager.Code.Normal, Next(results));
            first.Get(new[] { "ra03" });
            object[] refused = Next(firstGet);
            Assert.Equal(AdminSetManager.Code.HTTP_ERROR_CONFLICT, refused[0]);
            Assert.Null(refused[1]);
        }

        [Fact]
        public void AdminResultInTheLivescopeStatusHeaderIsReported()
        {
            // A camera that answers 200 with the result in its Livescope-Status header, on the stand-in's address.
            this.server.Stop();
            HttpListener camera = new HttpListener();
            camera.Prefixes.Add("http://" + this.Connection().HostName + "/");
            camera.Start();
            camera.BeginGetContext(result =>
            {
                HttpListenerResponse response = camera.EndGetContext(result).Response;
                response.AddHeader("Livescope-Status", "409");
                response.Close();
            }, null);
            AdminSetManager admin = new AdminSetManager(this.Connection());
            BlockingCollection<AdminSetManager.Code> codes = new BlockingCollection<AdminSetManager.Code>();
            admin.OpenCompleted += codes.Add;
            admin.Open();
            // The HTTP status was 200, so Conflict can come only from the header.
            Assert.Equal(AdminSetManager.Code.Conflict, Next(codes));
            camera.Stop();
        }

        [Fact]
        public void WrongCredentialsAreUnauthorized()
        {
            AdminSetManager admin = new AdminSetManager(this.Connection("wrong"));
            BlockingCollection<AdminSetManager.Code> codes = new BlockingCollection<AdminSetManager.Code>();
            admin.OpenCompleted += codes.Add;
            admin.Open();
            // The admin manager reports the 401 as this code through OpenCompleted, while the
            // camera manager below raises a WebException that carries the 401 response.
            Assert.Equal(AdminSetManager.Code.CONTROL_WRITE_AUTHORITY_LV, Next(codes));

            WVHttpManager http = new WVHttpManager(this.Connection("wrong"));
            BlockingCollection<Exception> failures = new BlockingCollection<Exception>();
            http.OpenCameraServerExcept += failures.Add;
            http.OpenCameraServer();
            HttpWebResponse response = (HttpWebResponse)((WebException)Next(failures)).Response;
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public void AdminOpenWithoutCameraIsAConnectionError()
        {
            this.server.Stop();
            AdminSetManager admin = new AdminSetManager(this.Connection());
            BlockingCollection<AdminSetManager.Code> codes = new BlockingCollection<AdminSetManager.Code>();
            admin.OpenException += codes.Add;
            admin.Open();
            Assert.Equal(AdminSetManager.Code.CONNECTION_ERROR, Next(codes));
        }

        /// <summary>
        /// Reads c.1.pan as an int from one information reply; the operators output is not used.
        /// </summary>
        private static int Pan(CameraInformation info)
        {
            CameraInformation.CameraOperator[] operators;
            return (int)info.GetLastCameraInformationArray(new[] { "c.1.pan" }, new[] { typeof(int) }, out operators)[0];
        }

        [Fact]
        public void ControlRightMoveAndYield()
        {
            BlockingCollection<object> results = new BlockingCollection<object>();
            BlockingCollection<object> moves = new BlockingCollection<object>();
            BlockingCollection<CameraInformation> infos = new BlockingCollection<CameraInformation>();
            // The two managers act as separate connections, so a control right held by one is
            // refused to the other.
            WVHttpManager http = this.OpenCameraServer(results);
            WVHttpManager other = this.OpenCameraServer(results);
            http.ClaimControlRightCompleted += results.Add;
            other.ClaimControlRightCompleted += results.Add;
            http.ControlCameraCompleted += moves.Add;
            http.ControlCameraExcept += moves.Add;
            http.YieldControlRightCompleted += () => results.Add("yielded");
            http.CameraInformationCompleted += infos.Add;

            http.StartGetCameraInformation(null, CameraInformation.CameraInformationType.VIDEO_PANO, 1);
            CameraInformation first = Next(infos);
            CameraInformation.CameraOperator[] operators;
            object[] values = first.GetLastCameraInformationArray(
                new[] { "c.1.pan.limit.max", "c.1.zoom.limit.max", "c.1.exp", "c.1.none" }, new[] { typeof(int), typeof(double), typeof(string), typeof(string) }, out operators);
            // Each item is read with its own type: the zoom limit 6000 comes back as a double, and
            // c.1.none, an item the camera does not send, comes back as null.
            Assert.Equal(new object[] { 17000, 6000d, "auto", null }, values);
            // The camera answers every second; a reply that changes nothing is not raised.
            CameraInformation unchanged;
            Assert.False(infos.TryTake(out unchanged, 2500));

            // Yields, claims and moves made at once reach the camera in the order they were made: every move finds the right.
            ControlCameraParameter move = new ControlCameraParameter { Pan = "1500" };
            for (int i = 0; i < 10; i++)
            {
                http.YieldCameraControlRight();
                Assert.True(http.ClaimCameraControlRight());
                http.ControlCamera(move);
            }
            for (int i = 0; i < 10; i++)
            {
                // ControlCameraExcept feeds the same queue, so a move refused for lack of the
                // right would put an exception here and fail Assert.Same.
                Assert.Same(move, Next(moves));
            }
            // Each of the ten yields adds "yielded" and each of the ten claims adds its control
            // answer, so exactly ten of the twenty must be enabled. Only one info is then taken:
            // the first move sets c.1.pan from 0 to 1500, which lies within the ±17000 limits, and
            // the later moves send the same value.
            Assert.Equal(10, Enumerable.Range(0, 20).Count(i => (string)Next(results) == "enabled"));
            // The move's reply carries only what changed; the manager keeps every item.
            Assert.Equal(new object[] { 1500, null }, Next(infos).GetLastCameraInformationArray(new[] { "c.1.pan", "c.1.pan.limit.max" }, new[] { typeof(int), typeof(int) }, out operators));
            // The manager answers from the items it has received, so the limit sent only in the
            // first reply is still 17000 here.
            Assert.Equal(17000, http.GetLastCameraInformationArray(new[] { "c.1.pan.limit.max" }, new[] { typeof(int) }, out operators)[0]);

            // True only means the claim was sent; the answer is disabled because http still holds
            // the right.
            Assert.True(other.ClaimCameraControlRight());
            Assert.Equal("disabled", Next(results));
            http.YieldCameraControlRight();
            Assert.Equal("yielded", Next(results));
            other.ClaimCameraControlRight();
            Assert.Equal("enabled", Next(results));
            // other now holds the right. -500 lies within the pan limits and is kept as sent, and
            // http's information stream sees the change because both connections share one camera
            // state.
            Assert.True(other.ControlCamera(true, new ControlCameraParameter { Pan = "-500" }));
            Assert.Equal(-500, Pan(Next(infos)));
            // Ends the information polling started above.
            http.StopGetCameraInformationStream();
        }

        [Fact]
        public void ControlWithoutRightFailsAsLivescopeStatus()
        {
            BlockingCollection<object> results = new BlockingCollection<object>();
            WVHttpManager http = this.OpenCameraServer(results);
            http.ControlCameraExcept += results.Add;
            http.ControlCamera(new ControlCameraParameter { Zoom = "1000" });
            WebException failure = (WebException)Next(results);
            Assert.Equal("Livescope-Status:408", failure.Message);
            // The response it carries is still readable.
            Assert.Equal(HttpStatusCode.OK, ((HttpWebResponse)failure.Response).StatusCode);
            Assert.Equal("OK", ((HttpWebResponse)failure.Response).StatusDescription);
        }

        [Fact]
        public void VideoFrameIsFetchedAndMissingPanoramaIsNotFound()
        {
            BlockingCollection<object> results = new BlockingCollection<object>();
            WVHttpManager http = this.OpenCameraServer(results);
            // The frame arrives as a pointer and a length, so it is copied into a managed array
            // inside the handler.
            http.VideoImageCompleted += (serial, data, size) =>
            {
                byte[] jpeg = new byte[size];
                System.Runtime.InteropServices.Marshal.Copy(data, jpeg, 0, size);
                results.Add(new object[] { serial, jpeg });
            };
            http.GetPanoramaImageExcept += results.Add;

            Assert.True(http.GetVideoImage(new VideoImageParameter()));
            object[] frame = (object[])Next(results);
            // The serial of the first frame fetched is 1.
            Assert.Equal(1, frame[0]);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { ((byte[])frame[1])[0], ((byte[])frame[1])[1] });
            // A manager that has not opened a camera server refuses the fetch and returns false.
            Assert.False(new WVHttpManager(this.Connection()).GetVideoImage(new VideoImageParameter()));

            http.GetPanoramaImage(new PanoramaImageParameter());
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)((WebException)Next(results)).Response).StatusCode);
        }

        [Fact]
        public void ConnectionDataComesFromTheCommandLine()
        {
            // The first argument is the program itself; host, user and password follow in that
            // order, and the switches set the connection type and the camera type.
            ConnectionData data = new ConnectionData(new[] { "Preset.exe", "camera.local:8080", "admin", "pw", "/ssl", "/type:VBHttp" });
            Assert.Equal("camera.local:8080", data.HostName);
            Assert.Equal(new[] { "admin", "pw" }, new[] { data.UserName, data.Password });
            Assert.Equal(ConnectionData.ConnectionType.SSL, data.ConnectType);
            Assert.Equal(ConnectionData.CameraType.VBHttp, data.CamType);

            // With no other arguments the host is empty and both types keep their defaults.
            ConnectionData none = new ConnectionData(new[] { "Preset.exe" });
            Assert.Equal(string.Empty, none.HostName);
            Assert.Equal(ConnectionData.CameraType.VBS, none.CamType);
            Assert.Equal(ConnectionData.ConnectionType.HTTP, none.ConnectType);
        }
    }
}
