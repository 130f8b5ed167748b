// Stand-in for the answer-sheet recognition engine (a native library that is not to be had).
// It holds only the calls the client makes and does no image analysis: it reads the paper
// template XML, the same file PaperTemplateInfo.Load reads:
//
//   <template>
//     <paper><paperID>..</paperID><paperNumber>..</paperNumber><pieceCount>N</pieceCount>
//            <pageCount>P</pageCount></paper>
//     <piece1><pieceType>..</pieceType><pieceName>..</pieceName><pageNumber>..</pageNumber></piece1>
//     ... up to pieceN
//   </template>
//
// The pieces are the template's slices. pageCount, pieceName and pageNumber are this stand-in's
// choice of names; a missing pageCount counts as 1, a missing pageNumber as page 1.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace FenreNex
{
    public static class ImgProcess
    {
        /// <summary>Result codes of SetPaperTemplate; GetFailResultName names them.</summary>
        public const int OK = 0;
        public const int TEMPLATE_NOT_FOUND = 1;
        public const int TEMPLATE_INVALID = 2;

        class Slice
        {
            public string name;
            public int type;
            public int pageNumber;
        }

        class Template
        {
            public int pageCount;
            public Slice[] slices;
        }

        static readonly Dictionary<int, Template> templates = new Dictionary<int, Template>();
        static readonly Dictionary<int, string> outputDirectories = new Dictionary<int, string>();
        static Template current;
        static string lastError = string.Empty;

        static int[] itemTypes = new int[0];
        static int[] itemOptionCounts = new int[0];
        static int[] itemRightAnswers = new int[0];

        public static int SetPaperTemplate(string path)
        {
            return SetPaperTemplate(0, path);
        }

        /// <summary>
        /// Loads the template into a slot; the Get calls then answer for it. 0 when loaded.
        /// </summary>
        public static int SetPaperTemplate(int slot, string path)
        {
            XElement doc;
            try
            {
                doc = XElement.Load(path);
            }
            catch (System.IO.IOException e)
            {
                lastError = e.Message;
                return TEMPLATE_NOT_FOUND;
            }
            catch (Exception e)
            {
                lastError = e.Message;
                return TEMPLATE_INVALID;
            }

            XElement paper = doc.Element("paper");
            XElement pieceCount = paper == null ? null : paper.Element("pieceCount");
            if (pieceCount == null)
            {
                lastError = "模板缺少 paper/pieceCount";
                return TEMPLATE_INVALID;
            }
            try
            {
                Template template = new Template();
                template.pageCount = (int?)paper.Element("pageCount") ?? 1;
                template.slices = new Slice[(int)pieceCount];
                for (int i = 0; i < template.slices.Length; i++)
                {
                    XElement piece = doc.Element("piece" + (i + 1));
                    if (piece == null)
                    {
                        lastError = "模板缺少 piece" + (i + 1);
                        return TEMPLATE_INVALID;
                    }
                    template.slices[i] = new Slice
                    {
                        name = (string)piece.Element("pieceName") ?? "",
                        type = (int)piece.Element("pieceType"),
                        pageNumber = (int?)piece.Element("pageNumber") ?? 1,
                    };
                }
                templates[slot] = template;
                current = template;
                lastError = string.Empty;
                return OK;
            }
            catch (Exception e)
            {
                lastError = e.Message;
                return TEMPLATE_INVALID;
            }
        }

        public static string GetLastErrorDescription()
        {
            return lastError;
        }

        public static void SetOutputDirectory(int slot, string dir)
        {
            outputDirectories[slot] = dir;
        }

        public static int GetPageCount()
        {
            return current == null ? 0 : current.pageCount;
        }

        public static int GetSliceCount()
        {
            return current == null ? 0 : current.slices.Length;
        }

        public static string GetSliceName(int index)
        {
            return current.slices[index].name;
        }

        public static int GetSliceType(int index)
        {
            return current.slices[index].type;
        }

        public static int GetSlicePageNumber(int index)
        {
            return current.slices[index].pageNumber;
        }

        public static void SetItemInfoCount(int count)
        {
            itemTypes = new int[count];
            itemOptionCounts = new int[count];
            itemRightAnswers = new int[count];
        }

        public static void SetItemType(int index, int type)
        {
            itemTypes[index] = type;
        }

        public static void SetItemOptionCount(int index, int optionCount)
        {
            itemOptionCounts[index] = optionCount;
        }

        public static void SetItemRightAnswer(int index, int rightAnswerFlags)
        {
            itemRightAnswers[index] = rightAnswerFlags;
        }

        public static string GetFailResultName(int libResult)
        {
            switch (libResult)
            {
                case OK:
                    return "成功";
                case TEMPLATE_NOT_FOUND:
                    return "模板文件不存在";
                case TEMPLATE_INVALID:
                    return "模板格式错误";
                default:
                    return "识别失败(" + libResult + ")";
            }
        }
    }
}
