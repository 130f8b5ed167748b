/*
 * Lets one scan run cover several tests and their paper templates around a single ScanData that
 * holds the currently active test. Either SetValueFromScanData wraps one existing ScanData as a
 * single class exam, or ConvertToTestInfos builds test infos from a web reply, with templates at
 * matching indexes. LateInit then picks as main template the first one that has both a paper
 * number piece and an examinee number piece. SetCurrentTestInfo switches ScanData and ImgProcess
 * to another test, and the overload with a slot also sets the slot's output folder.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using EvmeRen.Util;
using FenreNex.API;
using FenreNex.Scan;

namespace FenreNex.Data
{
    public class ScanMultData
    {
        public ScanData scanData;//对应主试卷

        public TestInfo[] testInfos;//总试卷信息
        public PaperTemplateInfo[] paperTemplateInfos;//总试卷模板信息
        public static readonly int WAITTING_TESTITEM_COMPLETE = 0;//需要等待该题卡完成
        public static readonly int TESTITEM_COMPLETE = 1;//该题卡完成
        public static readonly int TESTITEM_ERROR = 2;//发生错误
        public static readonly int TESTALL_COMPLETE = 3;//所有题卡都完成
        /// <summary>
        /// Needs testInfos set; it reads the test at mainTemplateIndex.
        /// </summary>
        public String mainTestId { get { return testInfos[mainTemplateIndex].testID.ToString(); } }//主试卷信息
        public String loginId { get; set; }
        public String accountNumber { get; set; }

        public bool IsClassExam { get; set; }//区别联考单份和多份试卷

        public int paperTemplateCount { get { return paperTemplateInfos.Length; } }
        public int mainTemplateIndex { get; private set; }//区别是哪份主试卷

        /// <summary>
        /// Native thread id, used only in the log prefix built by get_cur_time.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern UInt32 GetCurrentThreadId();

        public ScanMultData()
        {
            scanData = new ScanData();
        }

        /// <summary>
        /// Copies each student's school name from the first school with the same id. testInfos and
        /// paperTemplateInfos are filled from scanData only if they are still null, so arrays set
        /// earlier are kept. It always switches to single class-exam mode with index 0 as the main
        /// test.
        /// </summary>
        public void SetValueFromScanData(ScanData scanData)
        {
            this.scanData = scanData;
            if (this.scanData.studentInfos != null && this.scanData.schoolInfos != null)
            {
                foreach (StudentInfo item in this.scanData.studentInfos)
                {
                    foreach (SchoolInfo sItem in this.scanData.schoolInfos)
                    {
                        if (sItem.id == item.schoolId)
                        {
                            item.schoolName = sItem.name;
                            break;
                        }
                    }
                }
            }
            loginId = scanData.teacherId;
            if (scanData.testInfo != null && this.testInfos == null)
            {
                this.testInfos = new TestInfo[] { scanData.testInfo };
            }
            if (scanData.paperTemplateInfo != null && paperTemplateInfos == null)
            {
                this.paperTemplateInfos = new PaperTemplateInfo[] { scanData.paperTemplateInfo };
            }
            this.IsClassExam = true;
            this.mainTemplateIndex = 0;//联考单份试卷，默认主试卷
        }

        public void ConvertToTestInfos(MultTestInfo.TestItem[] testItems)
        {
            // Index i of testInfos stands for test item i, and paperTemplateInfos must follow the
            // same order, because LateInit and SetCurrentTestInfo index both with one value.
            testInfos = testItems.Select(t => new TestInfo
            {
                testID = t.id,//试卷ID
                testName = t.exam_name,//考试名称            
                paperNumber = t.paper_number,//试卷编号
                classID = t.grade_id,//年级Id
                createDate = t.ctime,//试卷创建时间
                semester = t.semester,//考试学期
                subject = t.paper_subject,//试卷学科
                paper_name = t.paper_name,
                is_GRK = t.is_GRK,//是否有题卡
                create_grk_step = t.create_grk_step,//创建题卡的阶段
                school_id = t.school_id,//所属学校
                teacher_id = t.teacher_id//创建者ID
            }).ToArray();
        }

        /// <summary>
        /// Only the first template with both pieces becomes the main one; its template is loaded
        /// into ImgProcess and its folders are set up. The result is false only when
        /// scanData.testInfo is still null, so a testInfo set earlier also gives true.
        /// </summary>
        public bool LateInit()
        {
            for (int i = 0; i < paperTemplateInfos.Length; i++)
            {
                PaperTemplateInfo item = paperTemplateInfos[i];

                //检查是否同时支持准考证与试卷编码，以便找出主试卷
                if (item.hasExamineeNumberPiece && item.hasPaperNumberPiece)
                {
                    mainTemplateIndex = i;

                    scanData.paperTemplateInfo = item;
                    ImgProcess.SetPaperTemplate(item.source);

                    scanData.testInfo = testInfos[i];
                    scanData.SetScanDirPath();
                    break;
                }
            }
            return scanData.testInfo != null;
        }

        public void SetCurrentTestInfo(int index)
        {
            // With a single test nothing switches, because LateInit or SetValueFromScanData has
            // already set it up.
            if (testInfos.Length > 1)
            {
                scanData.paperTemplateInfo = paperTemplateInfos[index];
                //scanData.testInfo内的testInfo.paperNumber必须为webapi返回值，若扫到的试卷编号不一致，才判断试卷不正确！！
                scanData.testInfo = testInfos[index];
                // The template is switched before SetScanDirPath, which uses the new testInfo's id
                // for the folders.
                ImgProcess.SetPaperTemplate(scanData.paperTemplateInfo.source);
                scanData.SetScanDirPath();
            }
        }

        private string get_cur_time()
        {
            // Log prefix: local time to milliseconds followed by the native thread id.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + GetCurrentThreadId() + " ";
        }

        public void SetCurrentTestInfo(int i, int index)
        {
            if (testInfos.Length > 1)
            {
                scanData.paperTemplateInfo = paperTemplateInfos[index];
                //scanData.testInfo内的testInfo.paperNumber必须为webapi返回值，若扫到的试卷编号不一致，才判断试卷不正确！！
                scanData.testInfo = testInfos[index];
                // Same as the overload above, but both the template and the output folder are set
                // for ImgProcess slot i.
                ImgProcess.SetPaperTemplate(i, scanData.paperTemplateInfo.source);
                scanData.SetScanDirPath(i);

                Console.WriteLine(get_cur_time() + "◆◆◆SetCurrentTestInfo... i={0},index={1}", i, index);
            }
        }
    }
}
