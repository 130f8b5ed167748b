/*
 * Groups the PageData of one student's paper in a fixed-size array, fans the scan lifecycle calls
 * out to every page, and answers questions about the pages as a whole. CreatePaperDatas builds one
 * PaperData per student, each with its own page objects, and AddOriginalImage routes an incoming
 * image to a page by its 1-based number.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;

namespace FenreNex.Scan
{
    /// <summary>
    /// 试卷数据
    /// </summary>
    public class PaperData
    {
        /// <summary>
        /// 页面数据
        /// </summary>
        public readonly PageData[] pageDatas;

        /// <summary>
        /// A pageCount of 0 gives an empty paper; a negative count makes the array allocation throw
        /// OverflowException.
        /// </summary>
        public PaperData(int pageCount)
        {
            pageDatas = new PageData[pageCount];
            for (int i = 0; i < pageCount; i++)
            {
                pageDatas[i] = new PageData();
            }
        }

        /// <summary>
        /// 标记为缺考
        /// </summary>
        public void AbsentMarked()
        {
            foreach(var v in pageDatas)
            {
                v.AbsentMarked();
            }
        }

        /// <summary>
        /// 扫描开始
        /// </summary>
        public void ScanBegin()
        {
            foreach (var v in pageDatas)
            {
                v.ScanBegin();
            }
        }

        /// <summary>
        /// 扫描结束
        /// </summary>
        public void ScanEnd()
        {
            foreach (var v in pageDatas)
            {
                v.ScanEnd();
            }
        }

        /// <summary>
        /// 清除页面状态
        /// </summary>
        public void Clear()
        {
            foreach (var v in pageDatas)
            {
                v.Clear();
            }
        }

        /// <summary>
        /// 试卷是否有错误数据
        /// </summary>
        /// <returns></returns>
        public bool HasError()
        {
            // Stops at the first page with an error; an empty paper has none.
            foreach (var v in pageDatas)
            {
                if (v.HasError())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 页面数据是否已经完成扫描
        /// </summary>
        /// <returns></returns>
        public bool IsCompleted()
        {
            // Stricter than HasError: an Absent page also makes this false, while an empty paper
            // counts as complete.
            foreach (var v in pageDatas)
            {
                if (v.state != PageState.Normal)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 所有页面数据是否都处于原始状态
        /// </summary>
        /// <returns></returns>
        public bool IsNone()
        {
            foreach (var v in pageDatas)
            {
                if (v.state != PageState.None)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取处于等待页的所有页码
        /// </summary>
        /// <returns></returns>
        public List<int> GetIndexOfWait()
        {
            // Indices are 0-based, unlike AddOriginalImage's page numbers: if page 2 is waiting,
            // the list holds 1.
            List<int> list = new List<int>();
            for (int i = 0; i < pageDatas.Length; ++i)
            {
                if (pageDatas[i].state == PageState.Wait)
                {
                    list.Add(i);
                }
            }
            return list;
        }

        /// <summary>
        /// 是否都是缺考
        /// </summary>
        /// <returns></returns>
        public bool IsAbsent()
        {
            // Repeat pages also pass, so a paper whose pages are all Absent or Repeat counts as
            // absent; an empty paper returns true.
            foreach(var v in pageDatas)
            {
                if (v.state != PageState.Absent && v.state != PageState.Repeat)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 添加原始页面数据
        /// </summary>
        /// <param name="pageNumber">页号，从1开始</param>
        /// <param name="imageFilePath">文件名</param>
        /// <param name="angle">角度</param>
        public PageData AddOriginalImage(int pageNumber, string imageFilePath, int angle = 0, bool isAbsent = false)
        {
            // Page 1 maps to index 0; 0 or a number above the page count throws
            // IndexOutOfRangeException. The page is returned so the caller can act on it.
            int index = pageNumber - 1;
            PageData page = pageDatas[index];
            page.AddOriginalImage(imageFilePath, angle, isAbsent);
            return page;
        }

        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="studentCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public static PaperData[] CreatePaperDatas(int studentCount, int pageCount)
        {
            // Each student gets separate PageData instances, so state changes on one paper never
            // affect another.
            PaperData[] paperDatas = new PaperData[studentCount];
            for (int i = 0; i < studentCount; ++i)
                paperDatas[i] = new PaperData(pageCount);
            return paperDatas;
        }

        //单元测试
        public PaperData AddPage_UnitTest(int pageIndex, string imageFilePath)
        {
            // Sets the path directly with no state change or cell update, and returns the paper so
            // calls can be chained.
            PageData page = pageDatas[pageIndex];
            page.imageFilePath = imageFilePath;
            return this;
        }

    }
}
