/*
 * Checks how server JSON becomes API objects through JsonUtil.Deserialize, and how the list types
 * then drop entries by templateVersion. It also checks how ItemInfo turns a rightAnswer string
 * into bit flags, and how ApiProxy.Get reports a body or an HTTP error against a local
 * HttpListener. Each fact builds its own input, so no state is shared between them.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using EvmeRen.Util;
using FenreNex.API;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Server replies as ApiProxy parses them, through EvmeRen's JsonUtil.
    /// </summary>
    public class ApiReplyTests
    {
        [Fact]
        public void MissingRequiredMemberThrows()
        {
            // A teacher reply that carries every member; the same text also parses as the
            // AccountInfoBase type.
            const string teacher = "{\"ok\":true,\"serverTime\":1,\"teacherID\":\"9\",\"name\":\"n\",\"avatar\":\"\",\"schoolName\":\"s\",\"classList\":[]}";
            TeacherInfo info = JsonUtil.Deserialize<TeacherInfo>(teacher);
            Assert.Equal("9", info.teacherID);
            Assert.True(JsonUtil.Deserialize<AccountInfoBase>(teacher).IsTeacherAccount);

            // Dropping only teacherID makes deserialization throw, so a missing required member
            // fails instead of leaving null. A reply with nothing but ok also throws, so
            // ApiBaseInfo requires more than ok.
            Assert.Throws<SerializationException>(() => JsonUtil.Deserialize<TeacherInfo>(teacher.Replace("\"teacherID\":\"9\",", "")));
            Assert.Throws<SerializationException>(() => JsonUtil.Deserialize<ApiBaseInfo>("{\"ok\":false}"));
        }

        /// <summary>
        /// Builds one test entry as JSON in which only testID and templateVersion vary.
        /// </summary>
        static string Test(int id, int templateVersion)
        {
            return "{\"testID\":" + id + ",\"testName\":\"t\",\"paperNumber\":\"p\",\"classID\":1,\"className\":\"c\",\"createDate\":\"d\",\"templateVersion\":" + templateVersion + "}";
        }

        [Fact]
        public void TestListKeepsTemplateVersionsBelowTwo()
        {
            // Ids 1 to 4 carry versions 0, 2, 1 and 3, so filter keeps ids 1 and 3. liankaoList is
            // absent from the text, stays null and does not stop filter.
            var list = JsonUtil.Deserialize<TestList>("{\"testList\":[" + Test(1, 0) + "," + Test(2, 2) + "," + Test(3, 1) + "," + Test(4, 3) + "]}");
            list.filter();
            Assert.Equal(new long[] { 1, 3 }, list.testList.Select(t => t.testID));
            Assert.Null(list.liankaoList);

            // The second list is filtered by the same rule: version 2 goes and version 0 stays,
            // while the empty testList stays empty.
            var union = JsonUtil.Deserialize<TestList>("{\"testList\":[],\"liankaoList\":[" + Test(5, 2) + "," + Test(6, 0) + "]}");
            union.filter();
            Assert.Empty(union.testList);
            Assert.Equal(new long[] { 6 }, union.liankaoList.Select(t => t.testID));
        }

        [Fact]
        public void MultTestInfoKeepsTemplateVersionsBelowTwo()
        {
            // Placeholders are filled with Replace because string.Format would read the JSON
            // braces as format items. Item 1 has no templateVersion at all and is still kept.
            const string item = "{\"id\":{0},\"school_id\":1,\"teacher_id\":1,\"grade_id\":1,\"semester\":1{1}}";
            var info = JsonUtil.Deserialize<MultTestInfo>("{\"examList\":[" +
                item.Replace("{0}", "1").Replace("{1}", "") + "," +
                item.Replace("{0}", "2").Replace("{1}", ",\"templateVersion\":2") + "," +
                item.Replace("{0}", "3").Replace("{1}", ",\"templateVersion\":1") + "]}");
            info.filter();
            Assert.Equal(new long[] { 1, 3 }, info.examList.Select(t => t.id));
        }

        [Fact]
        public void RightAnswerFlags()
        {
            // For type 2, "1" gives 1 and "0" gives 2, and any other text gives 0. For types 1 and
            // 3 each letter sets one bit from A upward, so D gives 8 and CA gives 4|1=5. ABCDEA
            // gives 31, because the repeated A sets a bit that is already set. A null rightAnswer
            // gives 0.
            Assert.Equal(1, new ItemInfo { type = 2, rightAnswer = "1" }.rightAnswerFlags);
            Assert.Equal(2, new ItemInfo { type = 2, rightAnswer = "0" }.rightAnswerFlags);
            Assert.Equal(0, new ItemInfo { type = 2, rightAnswer = "A" }.rightAnswerFlags);
            Assert.Equal(8, new ItemInfo { type = 1, rightAnswer = "D" }.rightAnswerFlags);
            Assert.Equal(5, new ItemInfo { type = 3, rightAnswer = "CA" }.rightAnswerFlags);
            Assert.Equal(31, new ItemInfo { type = 3, rightAnswer = "ABCDEA" }.rightAnswerFlags);
            Assert.Equal(0, new ItemInfo { type = 1 }.rightAnswerFlags);
        }
    
        [Fact]
        public void GetHandsOnTheBodyOrTheError()
        {
            // Binding to port 0 lets the OS pick a free port, and the probe stops so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(prefix);
            server.Start();
            new Thread(() =>
            {
                // Answers exactly two requests, one for each Get below, and sends a body only for
                // P1.xml.
                for (int i = 0; i < 2; i++)
                {
                    var ctx = server.GetContext();
                    if (ctx.Request.Url.AbsolutePath == "/uploads/paper-template/P1.xml")
                    {
                        byte[] body = Encoding.UTF8.GetBytes("<模板/>");
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                        ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
            }).Start();

            try
            {
                AsyncHttpResponseEventArgs found = null, missing = null;
                // The callbacks can arrive on other threads, so the countdown waits for both
                // before anything is read.
                var done = new CountdownEvent(2);
                ApiProxy.Get(prefix + "uploads/paper-template/P1.xml", (AsyncHttpResponseEventArgs e) => { found = e; done.Signal(); });
                ApiProxy.Get(prefix + "uploads/paper-template/none.xml", (AsyncHttpResponseEventArgs e) => { missing = e; done.Signal(); });
                Assert.True(done.Wait(10000));

                // A success fills Result and leaves ErrorMessage null; a 404 does the reverse,
                // with the status code in the message.
                Assert.Equal("<模板/>", found.Result);
                Assert.Null(found.ErrorMessage);
                Assert.Null(missing.Result);
                Assert.Contains("404", missing.ErrorMessage);
            }
            finally
            {
                // Stops the listener even when an assertion above has failed.
                server.Close();
            }
        }
    }
}
