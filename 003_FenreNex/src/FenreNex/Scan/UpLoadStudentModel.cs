/*
 * Holds what the upload of one student's answer sheet needs: the student, the teacher and test
 * ids, and the folder and count of its zipped slices.
 */
using FenreNex.API;

namespace FenreNex.Scan
{
    /// <summary>
    /// 待上传的一份学生答卷
    /// </summary>
    public class UpLoadStudentModel
    {
        public StudentInfo studentInfo { get; set; }
        public string teacherId { get; set; }
        public string testId { get; set; }

        /// <summary>
        /// 压缩包所在目录
        /// </summary>
        public string zipDir { get; set; }

        /// <summary>
        /// 待上传子块数量
        /// </summary>
        public int sliceCount { get; set; }
    }
}
