/*
 * Drives exam selection for one teacher. It loads the teacher's plain tests and union tests into
 * two lists. For a chosen test it then loads the paper template, optional item details, and either
 * the students or the union schools, and passes the result to ExamControlAction. Each step is a
 * callback-based API call whose handler starts the next one. The isAsynRequest flag blocks a
 * second chain: beginWaitServerResponse sets it, and the end paths clear it through
 * endWaitServerResponse or syncCallMsgDialog.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EvmeRen.MVVM;
using EvmeRen.Util;
using FenreNex.API;
using FenreNex.Data;
using FenreNex.Resource.Controls;

namespace FenreNex.Exam
{
    public class ExamViewModel : ViewModelBase
    {
        /// <summary>
        /// The test currently being loaded. downloadPaperTemplate sets it, and the later callbacks
        /// read its paper number and IDs.
        /// </summary>
        private TestInfo testInfo;
        /// <summary>
        /// Parsed from the template file by initByPaperTemplate; item infos are added to it
        /// afterwards.
        /// </summary>
        private PaperTemplateInfo paperTemplateInfo;
        /// <summary>
        /// Kept from responseSchoolInfo so that responseStudentList can pass it on in the event.
        /// </summary>
        private SchoolInfo[] schoolInfos;
        private StudentInfo[] studentInfos;
        private TeacherInfo teacherInfo;
        /// <summary>
        /// Selects which tab's selection selectedItemFunc checks: true means the union list.
        /// </summary>
        private bool isUnionExam = false;
        private int unionTestAddCount = 0;
        private int testAddCount = 0;
        /// <summary>
        /// Busy guard for the load chain. It is set by beginWaitServerResponse or
        /// userControlEnable(false), and cleared only by userControlEnable(true).
        /// </summary>
        private bool isAsynRequest;
        private bool isUserControlEnable;

        private string testID;
        private TestShowModel testSelected;
        private TestShowModel unionTestSelected;
        public bool IsUnionExam { get => isUnionExam; set { isUnionExam = value; RaisePropertyChanged("IsUnionExam"); } }
        public int UnionTestAddCount { get => unionTestAddCount; set { unionTestAddCount = value; RaisePropertyChanged("UnionTestAddCount"); } }
        public int TestAddCount { get => testAddCount; set { testAddCount = value; RaisePropertyChanged("TestAddCount"); } }
        public bool IsAsynRequest { get => isAsynRequest; set { isAsynRequest = value; RaisePropertyChanged("IsAsynRequest"); } }
        public bool IsUserControlEnable { get => isUserControlEnable; set { isUserControlEnable = value; RaisePropertyChanged("IsUserControlEnable"); } }
        public string TestID { get => testID; set { testID = value; RaisePropertyChanged("TestID"); } }
        public TestShowModel TestSelected { get => testSelected; set { testSelected = value; RaisePropertyChanged("TestSelected"); } }
        public TestShowModel UnionTestSelected { get => unionTestSelected; set { unionTestSelected = value; RaisePropertyChanged("UnionTestSelected"); } }

        public ObservableCollection<TestShowModel> TestInfos { get; set; }
        public ObservableCollection<TestShowModel> UnionTestInfos { get; set; }

        public RelayCommand<object> ButtonCommand { get; set; }
        public RelayCommand<object> SelectedItemCommand { get; set; }
        public RelayCommand<object> SearchCommand { get; set; }

        /// <summary>
        /// Receives the fully loaded test. It is invoked only after the students arrive, or the
        /// schools when there are several.
        /// </summary>
        public Action<ExamEventArgs> ExamControlAction { get; set; }
        public Action<string> StateChangedAction { get; set; }
        public Action<KeyEventArgs> KeyDownPreviewAction { get; set; }
        /// <summary>
        /// Set by the view: true asks for the wait cursor and false restores it.
        /// </summary>
        public Action<bool> MouseWaitAction { get; set; }

        public ExamViewModel(TeacherInfo teacherInfo)
        {
            this.teacherInfo = teacherInfo;
            ButtonCommand = new RelayCommand<object>(o => btnFunc(o));
            SelectedItemCommand = new RelayCommand<object>(o => selectedItemFunc(o));
            SearchCommand = new RelayCommand<object>(o => searchTestIDFunc(o));
            // Key events routed here search by test ID on Enter.
            KeyDownPreviewAction = e => keyDownPreviewFunc(e);
            TestInfos = new ObservableCollection<TestShowModel>();
            UnionTestInfos = new ObservableCollection<TestShowModel>();
        }

        private void searchTestIDFunc(object obj)
        {
            getTestByID();
        }
        private void keyDownPreviewFunc(KeyEventArgs e)
        {
            // IsUserControlEnable is false during a request and before the first list arrives, so
            // Enter cannot start a lookup then. Handled stops the key from going further.
            if (e.Key == Key.Return && IsUserControlEnable)
            {
                getTestByID();
                e.Handled = true;
            }
        }
        private void initTabHeader()
        {
            TestAddCount = 0;
            UnionTestAddCount = 0;
        }
        /// <summary>
        /// On error the chain stops with a message. On success the XML text is saved locally and
        /// loaded as the template.
        /// </summary>
        private void responseTemplateXmlInfo(AsyncHttpResponseEventArgs e)
        {
            if (e.ErrorMessage != null)
            {
                syncCallMsgDialog(string.Format("下载试卷模板失败,原因:{0}", e.ErrorMessage));
                return;
            }

            // The folder is created first so that WriteAllText has somewhere to write.
            FileUtil.CreateDirectory(App.PaperTemplatesDir);
            // For example, paperNumber 1001 is saved as 1001.xml, which overwrites any earlier
            // copy.
            string fileName = testInfo.paperNumber + ".xml";
            string fileLocalPath = System.IO.Path.Combine(App.PaperTemplatesDir, fileName);
            System.IO.File.WriteAllText(fileLocalPath, e.Result);
            initByPaperTemplate(fileLocalPath);
        }
        private void responseSchoolInfo(ApiResultEventArgs e)
        {
            if (e.ErrorInfo != null)
            {
                syncCallMsgDialog(string.Format("下载联考学校列表失败,原因:{0}", e.ErrorInfo.errorMsg));
                return;
            }

            SchoolList list = e.Result as SchoolList;
            SchoolInfo[] schools = list.schools;
            if (ArrayUtil.IsNullOrEmpty(schools))
            {
                syncCallMsgDialog("此联考学校列表为空");
                return;
            }

            schoolInfos = list.schools;
            // With exactly one school, that school's students are fetched at once and the chain
            // continues in responseStudentList. With several, the event is raised with null
            // students and the wait ends.
            if (schoolInfos.Length == 1)
            {
                new ApiProxyTestLiankaoStudents(teacherInfo.teacherID, testInfo.testID.ToString(), schoolInfos[0].id.ToString(), responseStudentList);
            }
            else
            {
                ExamControlAction?.Invoke(new ExamEventArgs() { testInfo = testInfo, paperTemplateInfo = paperTemplateInfo,schoolInfos= schoolInfos, studentInfos = null, });
                endWaitServerResponse();
            }
        }
        /// <summary>
        /// Handles both plain tests and single-school union tests. An empty student list stops the
        /// chain with a message and raises no event.
        /// </summary>
        private void responseStudentList(ApiResultEventArgs e)
        {
            if (e.ErrorInfo != null)
            {
                syncCallMsgDialog(string.Format("下载考生信息失败,原因:{0}", e.ErrorInfo.errorMsg));
                return;
            }

            var list = e.Result as StudentInfoList;
            studentInfos = list.studentList;
            if (ArrayUtil.IsNullOrEmpty(studentInfos))
            {
                syncCallMsgDialog("考试没有学生，请在后台先添加学生再试");
            }
            else
            {
                ExamControlAction?.Invoke(new ExamEventArgs() { testInfo = testInfo, paperTemplateInfo = paperTemplateInfo, schoolInfos = schoolInfos, studentInfos = studentInfos, });
                endWaitServerResponse();
            }
        }
        /// <summary>
        /// A failed item-info request is only logged to the console. The chain still moves on to
        /// students or schools, using the template without item infos.
        /// </summary>
        private void responseTemplateJsonInfo(ApiResultEventArgs e)
        {
            if (e.ErrorInfo != null)
            {
                Console.WriteLine(e.ErrorInfo.errorMsg);
            }
            else
            {
                ItemInfoList list = e.Result as ItemInfoList;
                ItemInfo[] itemInfos = list.itemInfos;
                // The item infos are attached to the already parsed template before it is passed
                // on.
                paperTemplateInfo.SetItemInfos(itemInfos);

                // 把模板文件下载到本地
                string fileName = testInfo.paperNumber + ".json";
                // Saved as <paperNumber>.json, the file that initByPaperTemplate reads later when
                // useLocalItemInfos is set.
                string fileLocalPath = System.IO.Path.Combine(App.PaperTemplatesDir, fileName);
                System.IO.File.WriteAllText(fileLocalPath, e.Json);
            }
            downloadStudentInfosOrSchoolInfos();
        }
        private void responseExamList(ApiResultEventArgs e)
        {
            // A failed call shows up as a null result, and the message is then taken from
            // e.ErrorInfo.
            TestList list = e.Result as TestList;
            if (list == null)
            {
                syncCallMsgDialog(string.Format("获取考试列表失败,原因:{0}", e.ErrorInfo.errorMsg));
                return;
            }

            list.filter();
            TestInfo[] testInfos = list.testList;
            // A missing union list is treated as empty, so the Length and Where calls below work.
            TestInfo[] liankaoInfos = list.liankaoList ?? new TestInfo[0];
            if (ArrayUtil.IsNullOrEmpty(testInfos) && ArrayUtil.IsNullOrEmpty(liankaoInfos))
            {
                syncCallMsgDialog("还没有考试，请先创建考试。");
                return;
            }

            // 设置teacherid原idea未返回，待服务端更新传回
            long teacherId = Convert.ToInt64(teacherInfo.teacherID);
            // Union tests whose isCombine is nonzero are dropped. Both lists get the current
            // teacher ID written into each TestInfo; Select with a side effect changes the
            // original objects, and ToArray makes it run.
            liankaoInfos = liankaoInfos.Where(t => t.isCombine == 0).Select(x => { x.teacher_id = teacherId; return x; }).ToArray();
            testInfos = testInfos.Select(x => { x.teacher_id = teacherId; return x; }).ToArray();

            // Dispatcher.Invoke waits for the update, so the collections are already filled when
            // the selection lines below read them.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => updateTestDatas(testInfos, liankaoInfos)));
            // The union tab is chosen only when there are no plain tests but some union tests. For
            // example, 0 plain and 3 union gives true, while 2 plain and 3 union gives false.
            IsUnionExam = testInfos.Length == 0 && liankaoInfos.Length != 0;
            TestSelected = TestInfos.Count > 0 ? TestInfos[0] : null;
            UnionTestSelected = UnionTestInfos.Count > 0 ? UnionTestInfos[0] : null;
            endWaitServerResponse();
        }
        private void updateTestDatas(TestInfo[] testInfos,TestInfo[] unionTestInfos)
        {
            foreach (var t in testInfos)
            {
                // ClassName shows the class count when a test spans several classes; for example,
                // classCount 3 shows "3". Otherwise it shows the class name.
                TestInfos.Add(new TestShowModel() { CreateDate = t.createDate, PaperNumber = t.paperNumber, TestName = t.testName, TestID = t.testID,  ClassName = t.classCount > 1 ? t.classCount.ToString() : t.className, TestInfo = t });
            }
            TestAddCount = TestInfos.Count;
            foreach(var t in unionTestInfos)
            {
                UnionTestInfos.Add(new TestShowModel() { CreateDate = t.createDate, PaperNumber = t.paperNumber, TestName = t.testName, TestID = t.testID, ClassName = t.classCount>1? t.classCount.ToString():t.className, TestInfo = t  });
            }
            UnionTestAddCount = UnionTestInfos.Count;
        }
        private void clearTestInfos()
        {
            TestInfos.Clear();
            UnionTestInfos.Clear();
        }
        public void VMLoaded()
        {
            refreshTestList();
        }
        #region 自定义方法
        /// <summary>
        /// Returns at once while a request is running. Otherwise it locks the controls, resets the
        /// tab counts and both lists, and calls ApiProxy.TestMine, which continues in
        /// responseExamList.
        /// </summary>
        private void refreshTestList()
        {
            if (isAsynRequest)
                return;

            beginWaitServerResponse();
            userControlEnable(false);
            initTabHeader();
            clearTestInfos();

            ApiProxy.TestMine(teacherInfo.teacherID, responseExamList);
        }
        /// <summary>
        /// Keeps the two flags opposite. Enabling the controls also clears the busy flag, which is
        /// how endWaitServerResponse releases the guard.
        /// </summary>
        private void userControlEnable(bool isEnable)
        {
            IsUserControlEnable = isEnable;
            IsAsynRequest = !isEnable;
        }
        private void selectedItemFunc(object obj)
        {
            // Nothing happens when the active tab has no selection, so no wait starts.
            if ((isUnionExam&&unionTestSelected == null)||(!isUnionExam && testSelected == null))
                return;

            if(isAsynRequest)
            {
                MessageBoxX.Warning("程序正在响应中，请稍后再试");
                return;
            }

            beginWaitServerResponse();
            // The command parameter names the list to load from: "test" or "union".
            string tag = obj as string;
            switch (tag)
            {
                case "test":
                    getTestInfo();
                    break;
                case "union":
                    getUnionTestInfo();
                    break;
            }
        }
        public void TestDoubleClick()
        {
            if(isAsynRequest)
            {
                MessageBoxX.Warning("程序正在响应中，请稍后再试");
                return;
            }

            beginWaitServerResponse();
            getTestInfo();
        }
        public void UnionTestDoubleClick()
        {
            if(isAsynRequest)
            {
                MessageBoxX.Warning("程序正在响应中，请稍后再试");
                return;
            }

            beginWaitServerResponse();
            getUnionTestInfo();
        }
        /// <summary>
        /// Without a selection, the wait begun by the caller ends right away. Otherwise the
        /// controls are locked and the template load starts.
        /// </summary>
        private void getTestInfo()
        {
            if (TestSelected != null)
            {
                userControlEnable(false);
                downloadPaperTemplate(TestSelected.TestInfo);
            }
            else
                endWaitServerResponse();
        }
        private void getUnionTestInfo()
        {
            if (UnionTestSelected != null)
            {
                userControlEnable(false);
                downloadPaperTemplate(UnionTestSelected.TestInfo);
            }
            else
                endWaitServerResponse();
        }
        private void downloadPaperTemplate(TestInfo testInfo)
        {
            // Must be set before anything else, because the XML callback and every step after it
            // read this field.
            this.testInfo = testInfo;

            string fileName = testInfo.paperNumber + ".xml";
            // A configured local template folder replaces the download. If the file is missing
            // there, the user is told and the busy state is cleared.
            if (!string.IsNullOrEmpty(App.Config.localPaperTemplatesDir))
            {
                // 使用本地的试卷模板文件
                string localFilePath = Path.Combine(App.Config.localPaperTemplatesDir, fileName);
                Console.WriteLine("[DEBUG] 加载本地试卷模板文件: {0}", localFilePath);
                if (File.Exists(localFilePath))
                {
                    // 试卷编号对应的文件存在
                    initByPaperTemplate(localFilePath);
                }
                else
                {
                    Console.WriteLine("[DEBUG] 未找到本地试卷模板文件");
                    syncCallMsgDialog(string.Format("未找到本地试卷模板文件:{0}", localFilePath));
                }
            }
            else
            {
                // The reply goes to responseTemplateXmlInfo, which saves the file and calls
                // initByPaperTemplate.
                ApiProxy.Get(ApiConfig.API_LOAD_PAPER_TEMPLATE + fileName, responseTemplateXmlInfo);
            }
        }
        private void initByPaperTemplate(string localFilePath)
        {
            // 设置模板文件
            int code = ImgProcess.SetPaperTemplate(localFilePath);
            // ImgProcess reports success as 0. Any other code stops the chain and shows its last
            // error description.
            if (code != 0)
            {
                syncCallMsgDialog(string.Format("试卷模板初始化失败,原因{0}", ImgProcess.GetLastErrorDescription()));
                return;
            }

            // 设置模板文件的实体表示
            paperTemplateInfo = PaperTemplateInfo.Load(localFilePath);
           
            // 是否存在必要的切片
            if (!paperTemplateInfo.hasExamineeNumberPiece && !paperTemplateInfo.hasPaperNumberPiece)
            {
                // Scanning needs at least one of the two identifying pieces; a template with
                // either one passes this check.
                syncCallMsgDialog("试卷模板不存在试卷编号、缺考标记、学号，不能进行扫描操作");
                return;
            }

            // 获取切片详细信息
            if (App.Config.useLocalItemInfos)
            {
                // 优先使用就模板json文件
                string fileName = testInfo.paperNumber + ".json";
                string fileLocalPath = System.IO.Path.Combine(App.PaperTemplatesDir, fileName);
                // A JSON file saved by an earlier download is used only when useLocalItemInfos is
                // set. If the file is absent, the code falls through to the network path below.
                if (System.IO.File.Exists(fileLocalPath))
                {
                    String json = System.IO.File.ReadAllText(fileLocalPath);
                    ItemInfoList list = JsonUtil.Deserialize<ItemInfoList>(json);
                    ItemInfo[] itemInfos = list.itemInfos;
                    paperTemplateInfo.SetItemInfos(itemInfos);

                    // 下载学生信息或联考学校线
                    downloadStudentInfosOrSchoolInfos();
                    return;
                }
            }

            // 从网络重新加载
            if (paperTemplateInfo.paperId != 0)
            {
                // With paperId 0 no item infos are requested and the chain goes straight to
                // students or schools. Otherwise responseTemplateJsonInfo continues it.
                new ApiProxyTestItemInfos(paperTemplateInfo.paperId.ToString(), responseTemplateJsonInfo);
            }
            else
            {
                downloadStudentInfosOrSchoolInfos();
            }
        }
        private void downloadStudentInfosOrSchoolInfos()
        {
            // Any nonzero is_GRK takes the school-list route through responseSchoolInfo before
            // students are loaded.
            if (testInfo.is_GRK == 0)// 非联考
                new ApiProxyTestStudents(teacherInfo.teacherID, testInfo.testID.ToString(), responseStudentList);
            else
                new ApiProxyTestLiankaoSchools(teacherInfo.teacherID, testInfo.testID.ToString(), responseSchoolInfo);
        }
        private void btnFunc(object obj)
        {
            string tag = obj as string;
            switch (tag)
            {
                case "fresh":
                    refreshTestList();
                    break;
                case "confirm":
                    getTestByID();
                    break;
            }
        }
        /// <summary>
        /// An empty ID only shows a warning and starts no wait. Otherwise the test is fetched by ID
        /// and handled in responseExamInfoByTestId.
        /// </summary>
        private void getTestByID()
        {
            if(!string.IsNullOrEmpty(testID))
            {
                beginWaitServerResponse();
                new ApiProxyTestGet(teacherInfo.teacherID, testID, responseExamInfoByTestId);
            }
            else
            {
                MessageBoxX.Warning("考试ID不能为空");
            }
        }
        /// <summary>
        /// Runs through the dispatcher so it can be called from API callbacks. It sets only the
        /// busy flag and leaves the enabled state of the controls alone.
        /// </summary>
        private void beginWaitServerResponse()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        IsAsynRequest = true;
                        MouseWaitAction?.Invoke(true);
                    }
               )
            );
        }
        /// <summary>
        /// Releases the guard: userControlEnable(true) clears IsAsynRequest and re-enables the
        /// controls, and then the normal cursor returns.
        /// </summary>
        private void endWaitServerResponse()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
               new Action(
                   () =>
                   {
                       userControlEnable(true);
                       MouseWaitAction?.Invoke(false);
                   }
              )
           );
        }
        /// <summary>
        /// A test whose is_end is nonzero has finished scanning and is refused. Otherwise it enters
        /// the same template chain as a test picked from the list.
        /// </summary>
        private void responseExamInfoByTestId(ApiResultEventArgs e)
        {
            if (e.ErrorInfo !=null)
            {
                syncCallMsgDialog(string.Format("下载考试信息失败,错误原因:{0}",e.ErrorInfo.errorMsg));
            }
            else
            {
                TestInfo testInfo = e.Result as TestInfo;
                if (testInfo.is_end != 0)
                {
                    syncCallMsgDialog(string.Format("下载考试信息失败,错误原因:{0}", "操作失败，考试扫描已结束"));
                }
                else
                    downloadPaperTemplate(testInfo);
            }
        }
        #endregion

        /// <summary>
        /// Stores the new teacher, clears the typed test ID and reloads through refreshTestList,
        /// which returns at once while a request is running.
        /// </summary>
        public void UpdateExamDatas(TeacherInfo teacherInfo)
        {
            this.teacherInfo = teacherInfo;
            TestID = string.Empty;
            refreshTestList();
        }
        /// <summary>
        /// Shared error exit: it shows the warning and then ends the wait so the controls become
        /// usable again.
        /// </summary>
        private void syncCallMsgDialog(string message)
        {
            MessageBoxX.Warning(message, null);
            endWaitServerResponse();
        }
        /// <summary>
        /// Disables the controls without setting IsAsynRequest, so a later refresh is not blocked.
        /// </summary>
        public void ForbidButtonDefault()
        {
            IsUserControlEnable = false;
        }
    }

    /// <summary>
    /// A row in the test lists. TestInfo keeps the source record that downloadPaperTemplate needs
    /// when the row is chosen.
    /// </summary>
    public class TestShowModel
    {

        public string CreateDate { get; set; }
        public string PaperNumber { get; set; }
        public string TestName { get; set; }
        public long TestID { get; set; }
        public string ClassName { get; set; }
        public TestInfo TestInfo { get; set; }
    }
}
