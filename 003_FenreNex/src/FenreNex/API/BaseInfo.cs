/*
 * Data-contract types for the JSON replies parsed by ApiProxy: ApiBaseInfo is read from every
 * reply to decide success and carry serverTime, ApiErrorInfo from failed ones, and the rest as
 * typed results. Under a data-contract serializer, members marked IsRequired must appear in the
 * reply, while optional numeric members default to zero when absent. Besides plain fields, several
 * types derive flags for account kind, exam kind, scan state and answer bit masks, and the filter
 * methods keep only entries whose templateVersion is below 2. Properties without DataMember, such
 * as TeacherInfo.scanAccount and StudentInfo.schoolName, are never filled from JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FenreNex.API
{

    /// <summary>
    /// ok decides which branch ApiProxy.Post takes; serverTime from an ok reply becomes the
    /// timestamp for signing later requests.
    /// </summary>
    [DataContract]
    public class ApiBaseInfo
    {
        /// <summary>
        /// 获取结果状态，true 成功 false 失败
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool ok { get; set; }

        [DataMember(IsRequired = true)]
        public long serverTime { get; set; }
    }

    /// <summary>
    /// errorId holds the server's code or, for local failures, the exception HResult that
    /// ApiProxy.Post copies in.
    /// </summary>
    [DataContract]
    public class ApiErrorInfo
    {
        [DataMember(IsRequired = true)]
        public long errorId { get; set; }
        [DataMember(IsRequired = true)]
        public string errorMsg { get; set; }

    }

    [DataContract]
    public class AccountInfoBase
    {
        /// <summary>
        /// Optional, so a reply without it deserializes to null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string accountType { get; set; }

        /// <summary>
        /// A null accountType counts as teacher; any value other than "teacher", "scan" or null,
        /// such as "admin", makes both flags false.
        /// </summary>
        public bool IsTeacherAccount { get { return this.accountType == "teacher" || this.accountType == null; }  }
        public bool IsScanAccount { get { return this.accountType == "scan"; } }
    }

    /// <summary>
    /// Extends AccountInfoBase, so the same account flags apply to teacher data.
    /// </summary>
    [DataContract]
    public class TeacherInfo : AccountInfoBase
    {
        [DataContract]
        public class ClassInfo
        {
            [DataMember(IsRequired = true)]
            public long id { get; set; }
            [DataMember(IsRequired = true)]
            public string name { get; set; }
        }

        [DataMember(IsRequired = true)]
        public string teacherID { get; set; }
        [DataMember(IsRequired = true)]
        public string name { get; set; }
        [DataMember(IsRequired = true)]
        public string avatar { get; set; }
        [DataMember(IsRequired = true)]
        public string schoolName { get; set; }
        [DataMember(IsRequired = true)]
        public ClassInfo[] classList { get; set; }

        /// <summary>
        /// Optional; absent means 0, so isSuperUser is false unless the reply sends a non-zero
        /// value.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int user_type { get; set; }

        public bool isSuperUser() { return this.user_type != 0; } 
        /// <summary>
        /// No DataMember attribute, so deserialization leaves it null; it has to be assigned by
        /// code.
        /// </summary>
        public ScanAccountInfo scanAccount { get; set; }
    }

    [DataContract]
    public class ScanAccountInfo : AccountInfoBase
    {
        [DataMember(IsRequired = true)]
        public string id { get; set; }
        [DataMember(IsRequired = true)]
        public string exampaper_id { get; set; }
        [DataMember(IsRequired = true)]
        public string create_time { get; set; }

        [DataMember(IsRequired = false)]
        public string examIds { get; set; }


    }

    /// <summary>
    /// examList is optional and may be null after deserialization.
    /// </summary>
    [DataContract]
    public class MultTestInfo
    {
        [DataMember(IsRequired = false)]
        public TestItem[] examList { get; set; }


        /// <summary>
        /// Keeps only items with templateVersion below 2, replacing examList in place; versions {1,
        /// 2, 0} keep 1 and 0, and an item lacking the field counts as 0. A null or empty list is
        /// left as is; nothing filters automatically, so this must be called after deserialization.
        /// </summary>
        public void filter()
        {
            if (!EvmeRen.Util.ArrayUtil.IsNullOrEmpty(this.examList))
            {
                var list = new List<TestItem>(this.examList.Length);
                foreach (var item in this.examList)
                {
                    if (item.templateVersion < 2)
                        list.Add(item);
                }
                this.examList = list.ToArray();
            }
        }

        [DataContract]
        public class TestItem
        {
            [DataMember(IsRequired = true)]
            public long id { get; set; }
            [DataMember(IsRequired = true)]
            public int school_id { get; set; }
            [DataMember(IsRequired = true)]
            public long teacher_id { get; set; }
            [DataMember(IsRequired = true)]
            public long grade_id { get; set; }
            [DataMember(IsRequired = true)]
            public int semester { get; set; }

            [DataMember(IsRequired = false)]
            public long paper_id { get; set; }

            /// <summary>
            /// 试卷编号
            /// </summary>
            [DataMember(IsRequired = false)]
            public string paper_number { get; set; }
            [DataMember(IsRequired = false)]
            public int paper_subject { get; set; }
            [DataMember(IsRequired = false)]
            public string paper_name { get; set; }
            [DataMember(IsRequired = false)]
            public string exam_name { get; set; }
            [DataMember(IsRequired = false)]
            public string exam_ctime { get; set; }
            [DataMember(IsRequired = false)]
            public int student_nums { get; set; }
            [DataMember(IsRequired = false)]
            public string attend_nums { get; set; }
            [DataMember(IsRequired = false)]
            public string read_nums { get; set; }
            [DataMember(IsRequired = false)]
            public float avg_score { get; set; }
            [DataMember(IsRequired = false)]
            public string ranks { get; set; }
            [DataMember(IsRequired = false)]
            public int is_GRK { get; set; }
            [DataMember(IsRequired = false)]
            public string grk_type { get; set; }
            [DataMember(IsRequired = false)]
            public string is_only_scan { get; set; }

            [DataMember(IsRequired = false)]
            public int create_grk_step { get; set; }
            [DataMember(IsRequired = false)]
            public int is_scan { get; set; }

            /// <summary>
            /// 考试状态(doing、end)
            /// </summary>
            [DataMember(IsRequired = false)]
            public string state { get; set; }
            [DataMember(IsRequired = false)]
            public int is_publish { get; set; }
            [DataMember(IsRequired = false)]
            public string ctime { get; set; }
            [DataMember(IsRequired = false)]
            public int statistics_status { get; set; }
            [DataMember(IsRequired = false)]
            public string statistics_error { get; set; }
            [DataMember(IsRequired = false)]
            public int scan_nums { get; set; }
            [DataMember(IsRequired = false)]
            public int templateVersion { get; set; }


            /// <summary>
            /// Exactly one of the two flags is true: is_GRK 0 is a class exam, any other value a
            /// joint exam.
            /// </summary>
            public bool isClassExam { get { return this.is_GRK == 0; } }
            public bool isJointExam { get { return this.is_GRK != 0; } }
        }
    }


    /// <summary>
    ///  /test/get.html
    /// </summary>
    [DataContract]
    public class TestInfo
    {
        [DataMember(IsRequired = true)]
        public long testID { get; set; }
        [DataMember(IsRequired = true)]
        public string testName { get; set; }
        [DataMember(IsRequired = true)]
        public string paperNumber { get; set; }

        /// <summary>
        /// 班级ID
        /// </summary>
        [DataMember(IsRequired = true)]
        public long classID { get; set; }
        [DataMember(IsRequired = true)]
        public string className { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [DataMember(IsRequired = true)]
        public string createDate { get; set; }


        [DataMember(IsRequired = false)]
        public int semester { get; set; }

        /// <summary>
        /// 1-小学语文 2-小学数学 3-小学外语 4-初中语文 5-初中数学 6-初中外语 
        /// 7-初中物理 8-初中化学 9-初中历史 10-初中生物 11-初中地理 12-初中政治 
        /// 13-高中语文 14-高中数学 15-高中外语 16-高中文科综合 17-高中理科综合
        /// 18-高中物理 19-高中化学 20-高中生物 21-高中历史 22-高中地理 23-高中政治
        /// </summary>
        [DataMember(IsRequired = false)]
        public int subject { get; set; }
        /// <summary>
        /// 试卷名
        /// </summary>
        [DataMember(IsRequired = false)]
        public string paper_name { get; set; }

        /// <summary>
        /// 考试状态，0：进行中，1：已结束 
        /// </summary>
        [DataMember(IsRequired = false)]
        public int is_end { get; set; }

        [DataMember(IsRequired = false)]
        public int is_GRK { get; set; }
        [DataMember(IsRequired = false)]
        public int create_grk_step { get; set; }
        [DataMember(IsRequired = false)]
        public int school_id { get; set; }
        [DataMember(IsRequired = false)]
        public int classCount { get; set; }

        [DataMember(IsRequired = false)]
        public int isCombine { get; set; }
        
        [DataMember(IsRequired = false)]
        public long teacher_id { get; set; }

        [DataMember(IsRequired = false)]
        public int templateVersion { get; set; }


        /// <summary>
        /// Same is_GRK rule as TestItem; an absent is_GRK reads as 0, that is, a class exam.
        /// </summary>
        public bool isClassExam { get { return this.is_GRK == 0; } }

        public bool isJointExam { get { return this.is_GRK != 0;  } }

        public void Dump()
        {
            Console.WriteLine("=== TestInfo Dump Begin ===");


            Console.WriteLine("=== TestInfo Dump End ===");
        }
    }

    [DataContract]
    public class TestList
    {
        /// <summary>
        /// Required, while liankaoList is optional and may stay null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public TestInfo[] testList { get; set; }

        [DataMember(IsRequired = false)]
        public TestInfo[] liankaoList { get; set; }

        /// <summary>
        /// Applies the same templateVersion &lt; 2 rule to both arrays and reassigns them.
        /// </summary>
        public void filter()
        {
            this.testList = this.filter(this.testList);
            this.liankaoList = this.filter(this.liankaoList);
        }

        private TestInfo[] filter(TestInfo[] testList)
        {
            // Null or empty arrays are returned unchanged, so an absent liankaoList stays null.
            if (EvmeRen.Util.ArrayUtil.IsNullOrEmpty(testList)) return testList;
            var list = new List<TestInfo>(testList.Length);
            foreach (var item in testList)
            {
                if (item.templateVersion < 2)
                    list.Add(item);
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// /test/students.html 中使用 
    /// </summary>
    [DataContract]
    public class StudentInfo
    {
        /// <summary>
        /// Optional; an absent value reads as 0, which GetStudentDirName treats as no ID.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int studentId { get; set; }

        [DataMember(IsRequired = false)]
        public int schoolId { get; set; }
        /// <summary>
        /// Not a data member; deserialization leaves it null.
        /// </summary>
        public string schoolName { get; set; }

        [DataMember(IsRequired = true)]
        public string studentNumber { get; set; }

        /// <summary>
        /// 唯一ID或UUID
        /// </summary>
        [DataMember(IsRequired = false)]
        public string uniqueNumber { get; set; }

        [DataMember(IsRequired = true)]
        public string studentName { get; set; }

        /// <summary>
        /// 0: 未开始
        /// 1: 开始阅卷且拍摄完成
        /// 2: 表示只开始阅卷
        /// </summary>
        [DataMember(IsRequired = true)]
        public int is_scan { get; set; }

        /// <summary>
        /// True for both is_scan 1 and 2; only 0 counts as not scanned.
        /// </summary>
        public bool IsScanned {  get {  return this.is_scan > 0; } }


        /// <summary>
        /// Picks one folder name per student by priority: with App.Config.isScanerCompare set, "ID"
        /// plus studentNumber; otherwise "ID" plus a non-zero studentId (42 gives "ID42"), then "U"
        /// plus uniqueNumber ("abc" gives "Uabc"), then the bare studentNumber. The flag changes
        /// which number follows "ID", so toggling it can point the same student at a different
        /// folder.
        /// </summary>
        private string GetStudentDirName()
        {
            if (App.Config.isScanerCompare)
            {
                return "ID" + studentNumber;
            }
            if (this.studentId != 0)
            {
                return "ID" + this.studentId.ToString();
            }
            else if (!string.IsNullOrEmpty(this.uniqueNumber))
            {
                return  "U" + this.uniqueNumber;
            } 
            else
                return studentNumber;
        }
        /// <summary>
        /// Joins the chosen name under parentPath; the folder itself is not created here.
        /// </summary>
        public string GetStudentDir(string parentPath)
        {
            return System.IO.Path.Combine(parentPath, GetStudentDirName());
        }
    }

    [DataContract]
    public class StudentInfoList
    {
        [DataMember(IsRequired = true)]
        public StudentInfo[] studentList { get; set; }
    }




    [DataContract]
    public class ApiResultSession
    {
        [DataMember(IsRequired = true)]
        public string session { get; set; }
    }

    [DataContract]
    public class VersionInfo
    {
        [DataMember(IsRequired = true)]
        public string version { get; set; }

        [DataMember(IsRequired = true)]
        public string url { get; set; }

        [DataMember(IsRequired = false)]
        public string requiredMinVersion { get; set; }

        [DataMember(IsRequired = false)]
        public string describe { get; set; }
    }



    [DataContract]
    public class SchoolInfo
    {
        [DataMember(IsRequired = true)]
        public int id { get; set; }
        [DataMember(IsRequired = true)]
        public string name { get; set; }
    }

    [DataContract]
    public class SchoolList
    {
        /// <summary>
        /// A public field rather than a property, still serialized through its DataMember
        /// attribute.
        /// </summary>
        [DataMember(IsRequired = true)]
        public SchoolInfo[] schools;
    }



    [DataContract]
    public class ItemInfo
    {
        [DataMember(IsRequired = false)]
        public int bigItemId { get; set; }

        [DataMember(IsRequired = false)]
        public int smallItemId { get; set; }

        /// <summary>
        /// 题类型   1-选择题 2-判断题 3-多项选择题
        /// </summary>
        [DataMember(IsRequired = true)]
        public int type { get; set; }

        /// <summary>
        /// 选择题答案  1-A类型的项 2-B类型的项 4-C类型的项 8-D类型的项 16-E类型的项 
        /// 多项选择题答案  3-AB类型的项 5-AC类型的项 9-AD类型的项 17-AE类型的项 6-BC类型的项
        ///                 10-BD类型的项 18-BE类型的项 12-CD类型的项 20-CE类型的项 24-DE类型的项 
        ///                 7-ABC类型的项 11-ABD类型的项 19-ABE类型的项 13-ACD类型的项 21-ACE类型的项 
        ///                 25-ADE类型的项 14-BCD类型的项 22-BCE类型的项 26-BDE类型的项 28-CDE类型的项 
        ///                 15-ABCD类型的项 23-ABCE类型的项 27-ABDE类型的项 29-ACDE类型的项 30-BCDE类型的项 
        ///                 31-ABCDE
        /// </summary>
        [DataMember(IsRequired = false)]
        public string rightAnswer { get; set; }

        /// <summary>
        /// 选项个数
        /// </summary>
        [DataMember(IsRequired = false)]
        public int optionCount { get; set; }

        /// <summary>
        /// Converts rightAnswer to a bit mask. For type 2 only "1" (mask 1) and "0" (mask 2) are
        /// recognized, and anything else gives 0. For other types each character sets bit (c - 'A')
        /// when that offset is 0 to 31: "AC" gives 1|4 = 5 and "BD" gives 2|8 = 10, repeated
        /// letters add nothing, and lowercase letters fall outside the range and are ignored.
        /// </summary>
        private int _GetRightAnswerFlags()
        {
            var s = this.rightAnswer;
            // A null or empty answer means no flags, for every type.
            if (string.IsNullOrEmpty(s)) return 0;
            if (this.type == 2)
            {
                if (s == "1") return 1;
                if (s == "0") return 2;
                return 0;
            }
            else
            {
                int nFlags = 0;
                foreach (var c in s)
                {
                    var index = c - 'A';
                    if (index >= 0 && index <= 31)
                        nFlags |= 1 << index;
                }
                return nFlags;
            }
        }

        /// <summary>
        /// Recomputed from rightAnswer on every read; nothing is cached.
        /// </summary>
        public int rightAnswerFlags { get { return this._GetRightAnswerFlags(); } }
    }

    [DataContract]
    public class ItemInfoList
    {
        [DataMember(IsRequired = true)]
        public ItemInfo[] itemInfos {  get; set; }
    }

}
