using System.Linq;
using System.Runtime.Serialization;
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
            const string teacher = "{\"ok\":true,\"serverTime\":1,\"teacherID\":\"9\",\"name\":\"n\",\"avatar\":\"\",\"schoolName\":\"s\",\"classList\":[]}";
            TeacherInfo info = JsonUtil.Deserialize<TeacherInfo>(teacher);
            Assert.Equal("9", info.teacherID);
            Assert.True(JsonUtil.Deserialize<AccountInfoBase>(teacher).IsTeacherAccount);

            Assert.Throws<SerializationException>(() => JsonUtil.Deserialize<TeacherInfo>(teacher.Replace("\"teacherID\":\"9\",", "")));
            Assert.Throws<SerializationException>(() => JsonUtil.Deserialize<ApiBaseInfo>("{\"ok\":false}"));
        }

        static string Test(int id, int templateVersion)
        {
            return "{\"testID\":" + id + ",\"testName\":\"t\",\"paperNumber\":\"p\",\"classID\":1,\"className\":\"c\",\"createDate\":\"d\",\"templateVersion\":" + templateVersion + "}";
        }

        [Fact]
        public void TestListKeepsTemplateVersionsBelowTwo()
        {
            var list = JsonUtil.Deserialize<TestList>("{\"testList\":[" + Test(1, 0) + "," + Test(2, 2) + "," + Test(3, 1) + "," + Test(4, 3) + "]}");
            list.filter();
            Assert.Equal(new long[] { 1, 3 }, list.testList.Select(t => t.testID));
            Assert.Null(list.liankaoList);

            var union = JsonUtil.Deserialize<TestList>("{\"testList\":[],\"liankaoList\":[" + Test(5, 2) + "," + Test(6, 0) + "]}");
            union.filter();
            Assert.Empty(union.testList);
            Assert.Equal(new long[] { 6 }, union.liankaoList.Select(t => t.testID));
        }

        [Fact]
        public void MultTestInfoKeepsTemplateVersionsBelowTwo()
        {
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
            Assert.Equal(1, new ItemInfo { type = 2, rightAnswer = "1" }.rightAnswerFlags);
            Assert.Equal(2, new ItemInfo { type = 2, rightAnswer = "0" }.rightAnswerFlags);
            Assert.Equal(0, new ItemInfo { type = 2, rightAnswer = "A" }.rightAnswerFlags);
            Assert.Equal(8, new ItemInfo { type = 1, rightAnswer = "D" }.rightAnswerFlags);
            Assert.Equal(5, new ItemInfo { type = 3, rightAnswer = "CA" }.rightAnswerFlags);
            Assert.Equal(31, new ItemInfo { type = 3, rightAnswer = "ABCDEA" }.rightAnswerFlags);
            Assert.Equal(0, new ItemInfo { type = 1 }.rightAnswerFlags);
        }
    }
}
