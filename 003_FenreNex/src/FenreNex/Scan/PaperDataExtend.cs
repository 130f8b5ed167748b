/*
 * Extension helpers that fill a paper's missing page images from another paper and list a paper's
 * image paths in page order.
 */
using System.Collections.Generic;
using System.Windows;
using FenreNex.Scan;
using System.Windows.Interop;
using System;

namespace FenreNex.Scan
{
    public static class PaperDataExtend
    {
        /// <summary>
        /// 拷贝试卷数据应用数据
        /// </summary>
        /// <param name="target"></param>
        /// <param name="source"></param>
        public static void CopyPathData(this PaperData target, PaperData source)
        {
            PageData[] targetPageDatas = target.pageDatas;
            PageData[] sourcePageDatas = source.pageDatas;
            // Requires source to have at least as many pages as target; only target pages without
            // a path take the source's path, angle and Absent flag.
            for (int i = 0; i < targetPageDatas.Length; ++i)
            {
                if (targetPageDatas[i].imageFilePath == null && sourcePageDatas[i].imageFilePath != null)
                {
                    PageData sourceData = sourcePageDatas[i];
                    // Invoke runs synchronously on the UI thread, where the cell update happens,
                    // so the captured i still holds the current index when the lambda runs.
                    Application.Current.Dispatcher.Invoke(new System.Action(() => targetPageDatas[i].AddOriginalImage(sourceData.imageFilePath, sourceData.angle, sourceData.state == PageState.Absent)));
                }
            }
        }


        /// <summary>
        /// 获取缩略图链的图片源
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static List<string> GetImageSource(this PaperData source)
        {
            List<string> imageFilePaths = new List<string>();
            // Pages without an image add null, so the list always has one entry per page.
            foreach (PageData page in source.pageDatas)
                imageFilePaths.Add(page.imageFilePath);
            return imageFilePaths;
        }
    }
}
