/*
 * Carries the chosen test, its paper template and its student or school lists to
 * ExamControlAction.
 */
using System;
using FenreNex.API;
using FenreNex.Data;

namespace FenreNex.Exam
{
    public class ExamEventArgs : EventArgs
    {
        public TestInfo testInfo;
        public PaperTemplateInfo paperTemplateInfo;
        public StudentInfo[] studentInfos;
        public SchoolInfo[] schoolInfos;
    }
}
