/*
 * Holds the data of one marking run: the test, its paper template, the schools and students, and
 * the folders where scanned images, slices and zip files go. PaperTemplateInfo and SliceInfo read
 * the template's page and slice layout from ImgProcess and, when a template file is given, add the
 * paper number and the kinds of pieces from its XML. ScanData resolves a scanned examinee code to
 * an index in its student array, which LateInit sorts by school and student number, and it checks
 * scanned paper and page numbers against the template. The school currently chosen is held as an
 * index, with -1 for none and -2 for all, and the schoolId property turns that index into the id
 * used for uploads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Linq;
using EvmeRen.Util;
using FenreNex.API;
using FenreNex.Scan;

namespace FenreNex.Data
{
    /// <summary>
    /// Only an id; AddImage tags each new page with the id of the most recent session.
    /// </summary>
    class ImageInputSession
    {
        public int id;
    }

    [DataContract]
    public class PageInfo
    {
        /// <summary>
        /// Not a DataMember, so it is left out when a PageInfo is serialised.
        /// </summary>
        public int studentIndex;

        [DataMember(IsRequired=true)]
        public string filename { get; set; }
        [DataMember(IsRequired=true)]
        public int checksum { get; set; }
        [DataMember(IsRequired=true)]
        public int imageInputSessionId { get; set; }
        [DataMember(IsRequired=false)]
        public int studentId { get; set; }
        [DataMember(IsRequired=false)]
        public int pageNumber { get; set; }
    }

    public class PaperTemplateInfo
    {
        public int paperId;
        public string paperNumber;

        public int pageCount;
        public int sliceCount;
        public SliceInfo[] sliceInfos;
        public ItemInfo[] itemInfos;

        public string source;

        public bool hasPaperNumberPiece;
        /// <summary>
        /// Filled by getUploadSliceCount, and can be smaller than sliceCount when sub-slices are
        /// combined.
        /// </summary>
        public int uploadSliceCount;//待上传子块数量

        public bool hasExamineeNumberPiece;

        /// <summary>
        /// Page and slice counts always come from ImgProcess; filePath only adds the paper id,
        /// paper number and piece flags read from the XML.
        /// </summary>
        public static PaperTemplateInfo Load(string filePath = null)
        {
            int pageCount = ImgProcess.GetPageCount();
            Console.WriteLine("PageCount = {0}", pageCount);

            int sliceCount = ImgProcess.GetSliceCount();
            Console.WriteLine("SliceCount = {0}", sliceCount);

            SliceInfo[] sliceInfos = new SliceInfo[sliceCount];
            for (int i = 0; i < sliceCount; i++)
                sliceInfos[i] = SliceInfo.Load(i);

            PaperTemplateInfo paperTemplateInfo = new PaperTemplateInfo();
            paperTemplateInfo.pageCount = pageCount;
            paperTemplateInfo.sliceCount = sliceCount;
            paperTemplateInfo.uploadSliceCount = getUploadSliceCount(sliceInfos);
            paperTemplateInfo.sliceInfos = sliceInfos;
            // With no template file, both piece flags stay true.
            paperTemplateInfo.hasPaperNumberPiece = true;//默认true
            paperTemplateInfo.hasExamineeNumberPiece = true;
            paperTemplateInfo.source = filePath;

            if (filePath != null)
            {
                // The XML is read as a root with a "paper" child holding paperID, paperNumber and
                // pieceCount, and with sibling elements piece1 to pieceN, each holding a
                // pieceType.
                XElement doc = XElement.Load(filePath);
                XElement paperXml = doc.Element("paper");
                paperTemplateInfo.paperId = Convert.ToInt32(paperXml.Element("paperID").Value);
                paperTemplateInfo.paperNumber = paperXml.Element("paperNumber").Value;

                // Both flags are cleared and then set again only by a piece of type 1 (paper
                // number) or type 2 (examinee number).
                paperTemplateInfo.hasPaperNumberPiece = false;
                paperTemplateInfo.hasExamineeNumberPiece = false;
                int pieceCount = Convert.ToInt32(paperXml.Element("pieceCount").Value);
                for (int i = 1; i <= pieceCount; i++)
                {
                    XElement item = doc.Element("piece" + i.ToString());
                    int pieceType = Convert.ToInt32(item.Element("pieceType").Value);
                    if (pieceType == 1)
                        paperTemplateInfo.hasPaperNumberPiece = true;
                    else if (pieceType == 2)
                        paperTemplateInfo.hasExamineeNumberPiece = true;
                }
            }

            return paperTemplateInfo;
        }

        /// <summary>
        /// When notCombineSubChips is set, each slice counts. Otherwise slices whose names split by
        /// '-' into at least three parts are grouped by the first three parts and each group counts
        /// once, names with fewer parts count alone, and all groups starting with '3' together
        /// count as one. Example: "1-0-1-a", "1-0-1-b", "3-0-1-x", "3-0-2-x" and "2-1" give 4, then
        /// 4 - 2 + 1 = 3.
        /// </summary>
        static int getUploadSliceCount(SliceInfo[] sliceInfos)
        {
            if (App.Config.notCombineSubChips)
                return sliceInfos.Length;
            else
            {
                int sliceUploadCount = 0;
                List<string> list = new List<string>();
                foreach (var sliceInfo in sliceInfos)
                {
                    string[] names = sliceInfo.name.Split('-');
                    if (names.Length >= 3)
                    {
                        string key = string.Format("{0}-{1}-{2}", names[0], names[1], names[2]);
                        if (!list.Contains(key))
                            list.Add(key);
                        else
                            continue;
                    }
                    sliceUploadCount++;
                }

                int examineeNumberCount = list.FindAll(t => t[0] == '3').Count;
                if (examineeNumberCount > 0)
                    sliceUploadCount = sliceUploadCount - examineeNumberCount + 1;//"3-0-1"

                return sliceUploadCount;
            }
        }

        /// <summary>
        /// Stores the array and pushes it into ImgProcess: first the count, then the type, option
        /// count and right answer of each item by index. A null array is stored but nothing is
        /// pushed.
        /// </summary>
        public void SetItemInfos(ItemInfo[] itemInfos)
        {
            this.itemInfos = itemInfos;

            if (itemInfos != null)
            {
                ImgProcess.SetItemInfoCount(itemInfos.Length);

                for (int i = 0; i < itemInfos.Length; i++)
                {
                    ItemInfo itemInfo = itemInfos[i];
                    ImgProcess.SetItemType(i, itemInfo.type);
                    ImgProcess.SetItemOptionCount(i, itemInfo.optionCount);
                    ImgProcess.SetItemRightAnswer(i, itemInfo.rightAnswerFlags);
                }
            }
        }
    }

    public class SliceInfo
    {
        public string name;
        public int type;
        public int pageNumber;

        /// <summary>
        /// Reads the name, type and page number of one slice from ImgProcess by its zero-based
        /// index.
        /// </summary>
        public static SliceInfo Load(int sliceIndex)
        {
            SliceInfo sliceInfo = new SliceInfo();
            sliceInfo.name = ImgProcess.GetSliceName(sliceIndex);
            sliceInfo.type = ImgProcess.GetSliceType(sliceIndex);

            sliceInfo.pageNumber = ImgProcess.GetSlicePageNumber(sliceIndex);

            Console.WriteLine("SliceInfo[{0}]: {1}, {2}, {3}", sliceIndex, sliceInfo.name, sliceInfo.type, sliceInfo.pageNumber);

            return sliceInfo;
        }
    }

    // 一次阅卷操作相关的数据
    public class ScanData
    {
        public TestInfo testInfo;
        public PaperTemplateInfo paperTemplateInfo;
        public SchoolInfo[] schoolInfos;
        public StudentInfo[] studentInfos;

        /// <summary>
        /// Both properties read other fields, so paperTemplateInfo must be set before
        /// template_paperNumber is read.
        /// </summary>
        public string template_paperNumber { get { return paperTemplateInfo.paperNumber; } }
        public bool hasStudent { get { return !ArrayUtil.IsNullOrEmpty(studentInfos); } }

        public const int STUDENT_ID_NONE = 0;

        public const int STUDENT_INDEX_NONE = -1;
        /// <summary>
        /// -1 means no school chosen, -2 means all schools, and any other value is an index into
        /// schoolInfos.
        /// </summary>
        public int currentSchoolIndex = SCHOOL_INDEX_NONE;

        public const int SCHOOL_INDEX_NONE = -1;
        public const int SCHOOL_INDEX_ALL = -2;

        /// <summary>
        /// Pages added by AddImage; checkSameImage compares a new page against them.
        /// </summary>
        private List<PageInfo> pageInfos = new List<PageInfo>();
        private List<ImageInputSession> imageInputSessions = new List<ImageInputSession>();

        public string OriginalImagesDir;
        public string SliceDir;
        public string ZipDir;

        // 未单独设置时使用testInfo.teacher_id
        string _teacherId;
        public string teacherId
        {
            get
            {
                // Setting teacherId back to null brings back the fallback to testInfo.teacher_id.
                if (_teacherId == null)
                    return testInfo.teacher_id.ToString();
                else
                    return _teacherId;
            }
            set
            {
                _teacherId = value;
            }
        }
        public string testID { get { return testInfo.testID.ToString(); } }

        public bool isNonSchool { get { return currentSchoolIndex == SCHOOL_INDEX_NONE; } }
        public bool isAllSchools { get { return currentSchoolIndex == SCHOOL_INDEX_ALL; } }
        //schoolId用于区分不同学校上传的数据，在上传的时候需要有该参数
        //在联考的时候它可能是0(表示不区分学校)
        public int schoolId
        {
            get
            {
                // A class exam always uses the test's own school. Otherwise the result is 0 for
                // all schools, -1 for none (GetUploadDatas returns nothing for -1), or the id of
                // the chosen school.
                if (testInfo.isClassExam)
                    return testInfo.school_id;
                else
                {
                    if (isAllSchools)
                        return 0;
                    else if (isNonSchool)
                        return SCHOOL_INDEX_NONE;
                    else
                        return schoolInfos[currentSchoolIndex].id;
                }
            }
        }

        /// <summary>
        /// One MD5 instance is reused for every checksum.
        /// </summary>
        readonly MD5 md5 = new MD5CryptoServiceProvider();

        /// <summary>
        /// Hashes the whole file in OriginalImagesDir and folds the 16-byte MD5 into one int by
        /// XOR-ing its four 4-byte words. Different files can give the same int, so checkSameImage
        /// also compares file contents.
        /// </summary>
        private int calcChecksum(string filename)
        {
            string filePath = Path.Combine(OriginalImagesDir, filename);
            byte[] data = File.ReadAllBytes(filePath);
            byte[] hash = md5.ComputeHash(data);

            int w1 = BitConverter.ToInt32(hash, 0);
            int w2 = BitConverter.ToInt32(hash, 4);
            int w3 = BitConverter.ToInt32(hash, 8);
            int w4 = BitConverter.ToInt32(hash, 12);

            return w1 ^ w2 ^ w3 ^ w4;
        }

        /// <summary>
        /// Linear search that returns the first student whose studentNumber matches exactly, or
        /// STUDENT_INDEX_NONE.
        /// </summary>
        int getStudentIndexByStudentNumber(string studentNumber)
        {
            for (int i = 0; i < studentInfos.Length; i++)
            {
                StudentInfo s = studentInfos[i];
                if (s.studentNumber.Equals(studentNumber))
                    return i;
            }
            return STUDENT_INDEX_NONE;
        }

        int getStudentIndexByUniqueNumber(string uniqueNumber)
        {
            for (int i = 0; i < studentInfos.Length; i++)
            {
                StudentInfo s = studentInfos[i];
                // Calls Equals on the argument, so a student whose uniqueNumber is null simply
                // does not match.
                if (uniqueNumber.Equals(s.uniqueNumber))
                    return i;
            }
            return STUDENT_INDEX_NONE;
        }

        /// <summary>
        /// The checksum is only a quick filter; true is returned only when the file contents are
        /// the same, and the new page does not need to be in pageInfos yet.
        /// </summary>
        private bool checkSameImage(PageInfo newPageInfo)
        {
            foreach (var oldPageInfo in pageInfos)
            {
                if (oldPageInfo.checksum == newPageInfo.checksum)
                {
                    // checksum相同时再比较文件内容
                    string filePath1 = Path.Combine(OriginalImagesDir, oldPageInfo.filename);
                    string filePath2 = Path.Combine(OriginalImagesDir, newPageInfo.filename);
                    if (FileUtil.SameContents(filePath1, filePath2))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void ImportImages()
        {
        }

        public void BeginImageInputSession()
        {
        }

        public void EndImageInputSession()
        {
        }

        public void AddImage(string filename)
        {
            // The checksum is read from disk here, so OriginalImagesDir must already be set by
            // SetScanDirPath.
            ImageInputSession session = imageInputSessions.Last();
            PageInfo newInfo = new PageInfo
            {
                filename = filename,
                checksum = calcChecksum(filename),
                imageInputSessionId = session.id
            };
            pageInfos.Add(newInfo);
        }

        /// <summary>
        /// Order matters: the folders need testInfo, and the students are sorted before any index
        /// into studentInfos is handed out. In a joint exam the only school is chosen when there is
        /// exactly one school and there are students; otherwise no school is chosen.
        /// </summary>
        public void LateInit()
        {
            SetScanDirPath();

            SortStudentInfos();

            if (testInfo.isJointExam)
            {
                if (schoolInfos.Length == 1 && hasStudent)
                    currentSchoolIndex = 0;
                else
                    currentSchoolIndex = SCHOOL_INDEX_NONE;
            }
        }

        /// <summary>
        /// For testID 42 slices go to TempDir/42 and zips to TempDir/test-42; each folder is
        /// created if missing, and a cache record for the test is then saved.
        /// </summary>
        public void SetScanDirPath()
        {
            OriginalImagesDir = App.OriginalImagesDir;
            FileUtil.CreateDirectory(OriginalImagesDir);

            SliceDir = Path.Combine(App.TempDir, testID);
            FileUtil.CreateDirectory(SliceDir);

            ZipDir = Path.Combine(App.TempDir, "test-" + testID);
            FileUtil.CreateDirectory(ZipDir);

            //保存扫描相关的缓存数据
            FenreNex.DB.CacheBLL.SetScanCacheData(new FenreNex.Scan.ScanCache(testID));
        }

        //多份阅卷相关，存储于不同文件中
        public void SetScanDirPath(int i)
        {
            OriginalImagesDir = App.OriginalImagesDir;
            FileUtil.CreateDirectory(OriginalImagesDir);

            SliceDir = Path.Combine(App.TempDir, testID);
            FileUtil.CreateDirectory(SliceDir);

            // The only difference from the overload above: ImgProcess is told to write slices for
            // slot i into SliceDir.
            ImgProcess.SetOutputDirectory(i,SliceDir);

            ZipDir = Path.Combine(App.TempDir, "test-" + testID);
            FileUtil.CreateDirectory(ZipDir);

            //保存扫描相关的缓存数据
            FenreNex.DB.CacheBLL.SetScanCacheData(new FenreNex.Scan.ScanCache(testID));
        }

        public void SortStudentInfos()
        {
            if (studentInfos != null)
            {
                // Sorts by school id, then by student number, so the students of each school sit
                // next to each other.
                Array.Sort<StudentInfo>(studentInfos, (s1, s2) =>
                {
                    int v = s1.schoolId - s2.schoolId;
                    if (v == 0)
                        return string.Compare(s1.studentNumber, s2.studentNumber);
                    else
                        return v;
                });
            }
        }

        /// <summary>
        /// Format 3 treats the code as a plain student number. Format 1 reads a one-letter prefix:
        /// "U12345" looks up unique number "12345", and "S…" looks up a student number only if
        /// supportStudentNumberBarcode is on. Any other format, or an empty code, gives
        /// STUDENT_INDEX_NONE. The index points into studentInfos as it is currently sorted.
        /// </summary>
        public int GetStudentIndex(String examineeNumber, int pieceFormatType)
        {
            if (String.IsNullOrEmpty(examineeNumber))
                return STUDENT_INDEX_NONE;

            if (pieceFormatType == 3)
            {
                return getStudentIndexByStudentNumber(examineeNumber);
            }
            else if (pieceFormatType == 1)
            {
                char c = examineeNumber.ElementAt(0);
                if (c == 'U')
                    return getStudentIndexByUniqueNumber(examineeNumber.Substring(1));
                else if(App.Config.supportStudentNumberBarcode && c=='S')
                    return getStudentIndexByStudentNumber(examineeNumber.Substring(1));
                else
                    return STUDENT_INDEX_NONE;
            }
            else
            {
                return STUDENT_INDEX_NONE;
            }
        }

        public bool checkPaperNumber(String paperNumber)
        {
            // Compares the scanned number against the test's own paper number; a null argument
            // gives false.
            return testInfo.paperNumber.Equals(paperNumber);
        }

        public bool checkPageNumber(int pageNumber)
        {
            // Page numbers start at 1; with 4 pages, 1 to 4 pass and 0 or 5 fail.
            return pageNumber >= 1 && pageNumber <= paperTemplateInfo.pageCount;
        }

        public int getPageNumber()
        {
            // Returns the template's total page count.
            return paperTemplateInfo.pageCount;
        }
    }
}
