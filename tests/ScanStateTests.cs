/*
 * Drives PaperData and its PageData pages while each page is bound to a DataCellModel, checking
 * page states and the cells' ScanResult, image and rotation. Scanning steps such as
 * AddOriginalImage, ScanBegin/ScanEnd, AbsentMarked and Clear move pages between states, and the
 * bound cells follow. One fact checks that ScanSaveModel.ConvertSaveDatas flattens grid rows into
 * save models; another checks error type names.
 */
using System.Collections.Generic;
using FenreNex;
using FenreNex.DB;
using FenreNex.Scan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Page and paper states as the scan grid shows them through the bound cells.
    /// </summary>
    public class ScanStateTests
    {
        /// <summary>
        /// Binds each page to its own cell, so page changes show up in cells[i].
        /// </summary>
        static PaperData BoundPaper(int pageCount, out DataCellModel[] cells)
        {
            var paper = new PaperData(pageCount);
            cells = new DataCellModel[pageCount];
            for (int i = 0; i < pageCount; i++)
            {
                cells[i] = new DataCellModel();
                paper.pageDatas[i].BindCell(cells[i]);
            }
            return paper;
        }

        [Fact]
        public void FirstImageThenRepeatThenDeleteRepeat()
        {
            var paper = BoundPaper(1, out var cells);
            var changed = new List<string>();
            cells[0].PropertyChanged += (o, e) => changed.Add(e.PropertyName);

            // Page numbers start at 1, so page 1 is pageDatas[0] and cells[0]; the last argument
            // becomes the cell's RotateTransform.
            PageData page = paper.AddOriginalImage(1, "a.jpg", 90);
            Assert.Equal(PageState.Normal, page.state);
            Assert.Equal(ScanResult.Success, cells[0].ScanResult);
            Assert.Equal("a.jpg", cells[0].ImageSource);
            Assert.Equal(90, cells[0].RotateTransform);
            Assert.Contains("ScanResult", changed);
            Assert.True(paper.IsCompleted());

            // A second image for the same page marks it Repeat with repeatCount 2. The cell shows
            // an error but keeps the first image.
            paper.AddOriginalImage(1, "b.jpg", 0);
            Assert.Equal(PageState.Repeat, page.state);
            Assert.Equal(2, page.repeatCount);
            Assert.Equal(ScanResult.Error, cells[0].ScanResult);
            Assert.Equal("a.jpg", cells[0].ImageSource);
            Assert.True(paper.HasError());
            Assert.False(paper.IsCompleted());

            // Dropping the repeat brings the count back to 1 and the page back to Normal and
            // Success.
            page.DeleteRepeat();
            Assert.Equal(PageState.Normal, page.state);
            Assert.Equal(1, page.repeatCount);
            Assert.Equal(ScanResult.Success, cells[0].ScanResult);
            Assert.False(paper.HasError());
        }

        [Fact]
        public void ScanBeginThenEndLeavesPagesWithoutImageMissing()
        {
            var paper = BoundPaper(3, out var cells);

            // ScanBegin marks every page as waiting. GetIndexOfWait returns 0-based indexes, and
            // waiting cells show Error.
            paper.ScanBegin();
            Assert.Equal(new List<int> { 0, 1, 2 }, paper.GetIndexOfWait());
            Assert.Equal(ScanResult.Error, cells[0].ScanResult);

            // Page number 2 is index 1, which leaves the wait list.
            paper.AddOriginalImage(2, "p2.jpg");
            Assert.Equal(new List<int> { 0, 2 }, paper.GetIndexOfWait());

            // ScanEnd turns every page still waiting into Miss.
            paper.ScanEnd();
            Assert.Empty(paper.GetIndexOfWait());
            Assert.Equal(PageState.Miss, paper.pageDatas[0].state);
            Assert.Equal(PageState.Normal, paper.pageDatas[1].state);
            Assert.Equal(PageState.Miss, paper.pageDatas[2].state);
            Assert.Equal(ScanResult.Success, cells[1].ScanResult);
            Assert.Equal(ScanResult.Error, cells[2].ScanResult);
            Assert.True(paper.HasError());
            Assert.False(paper.IsCompleted());
        }

        [Fact]
        public void AbsentMarksOnlyUntouchedPages()
        {
            var paper = BoundPaper(2, out var cells);
            // On an untouched paper every page becomes absent; that is neither an error nor
            // complete, and the cells show Success.
            paper.AbsentMarked();
            Assert.True(paper.IsAbsent());
            Assert.False(paper.HasError());
            Assert.False(paper.IsCompleted());
            Assert.Equal(ScanResult.Success, cells[0].ScanResult);

            var scanned = BoundPaper(2, out cells);
            scanned.AddOriginalImage(1, "p1.jpg");
            // A page that already has an image stays Normal, so the paper as a whole is not
            // absent.
            scanned.AbsentMarked();
            Assert.Equal(PageState.Normal, scanned.pageDatas[0].state);
            Assert.Equal(PageState.Absent, scanned.pageDatas[1].state);
            Assert.False(scanned.IsAbsent());
        }

        [Fact]
        public void ClearPutsPagesBackToNone()
        {
            var paper = BoundPaper(2, out var cells);
            paper.AddOriginalImage(1, "p1.jpg", 180);
            paper.AddOriginalImage(1, "again.jpg");

            // Clear drops the path, the repeat count, the cell image and the rotation, and sets
            // ScanResult back to None.
            paper.Clear();

            Assert.True(paper.IsNone());
            Assert.Null(paper.pageDatas[0].imageFilePath);
            Assert.Equal(0, paper.pageDatas[0].repeatCount);
            Assert.Equal(ScanResult.None, cells[0].ScanResult);
            Assert.Null(cells[0].ImageSource);
            Assert.Equal(0, cells[0].RotateTransform);
        }

        [Fact]
        public void ConvertSaveDatasSkipsRowsNotRecognisedAndKeepsPageIndex()
        {
            var done = new DataGridModel { UniqueNumber = "U1", SIDCode = 7, Record = ProcessState.Complete };
            done.CellModels.Add(new DataCellModel { ImageSource = "a.jpg", RotateTransform = 90, repeatCount = 1, State = PageState.Normal });
            done.CellModels.Add(new DataCellModel { ImageSource = "b.jpg", State = PageState.Miss });
            var none = new DataGridModel { UniqueNumber = "U2", Record = ProcessState.None };
            none.CellModels.Add(new DataCellModel { ImageSource = "c.jpg" });

            // The row with Record None is skipped. Each cell of the complete row becomes one model
            // that copies UniqueNumber and takes SIDCode as schoolId. pageIndex is the cell's
            // position, and state is the PageState value as an int.
            var models = ScanBLL.ScanSaveModel.ConvertSaveDatas(new[] { none, done });

            Assert.Equal(2, models.Length);
            Assert.All(models, m => Assert.Equal("U1", m.uniqueNumber));
            Assert.All(models, m => Assert.Equal(7, m.schoolId));
            Assert.Equal(new[] { 0, 1 }, new[] { models[0].pageIndex, models[1].pageIndex });
            Assert.Equal("a.jpg", models[0].imageFilePath);
            Assert.Equal(90, models[0].angle);
            Assert.Equal((int)PageState.Miss, models[1].state);
        }

        [Fact]
        public void ErrorTypeNames()
        {
            // Each error type maps to its own display name.
            Assert.Equal("重复页面", new ImageProcessError { type = ImageProcessErrorType.PageRepeat }.GetErrorTypeName());
            Assert.Equal("考号错误", new ImageProcessError { type = ImageProcessErrorType.StudentNumberNotFound }.GetErrorTypeName());
            Assert.Equal("页面缺失", new ImageProcessError { type = ImageProcessErrorType.PageNoFound }.GetErrorTypeName());
            Assert.Equal("其它", new ImageProcessError { type = ImageProcessErrorType.PaperNumberUnknow }.GetErrorTypeName());
            // A library error is named by the recognition engine from its result code.
            Assert.Equal(ImgProcess.GetFailResultName(2), new ImageProcessError { type = ImageProcessErrorType.LibraryError, libResult = 2 }.GetErrorTypeName());
        }
    }
}
