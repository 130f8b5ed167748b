/*
 * Console tool that either builds a manifest of file hashes for the working directory or checks
 * the directory against such a manifest. Building walks the folder tree recursively and filters by
 * extension, folder and name lists held in static fields. It hashes each kept file with MD5 and
 * writes the indented result to components.json. Verifying reads that manifest from the working
 * directory, or downloads it when it is absent. It then rehashes every listed file and reports
 * mismatches and missing files. Both paths use getMD5Hash, so hashes compare in the same uppercase
 * hex form.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Globalization;



namespace MD5Verification
{
    class Program
    {
        /// <summary>
        /// Relative component names are measured from this directory, captured once at startup; the
        /// loops that build names stop when they reach this exact string.
        /// </summary>
        static readonly string workDir = Directory.GetCurrentDirectory();
        static readonly string CONFIGNAME = "AppConfig.json";
        static readonly string COMPONENTNAME = "components.json";
        /// <summary>
        /// Filled once by environmentSetting; allowExtensionName reads it without a null check, so
        /// the build path sets it before scanning.
        /// </summary>
        static List<string> allowExList = null;
        /// <summary>
        /// Filled on first use by ignoreDirectoryName and ignoreComponentName respectively.
        /// </summary>
        static List<string> ignoreDirList = null;
        static List<string> ignoreNameList = null;
        /// <summary>
        /// Reads one key: Y verifies, N exits, and B, which the prompt does not offer, builds the
        /// manifest. Keys are upper-cased, so y and b also work; any other key asks again.
        /// </summary>
        static void Main(string[] args)
        {
            Console.Write("校验阅卷易扫描客户端组件信息(Y/N):");
            ConsoleKeyInfo keyInfo = Console.ReadKey();
            Console.WriteLine();
            string selKey = keyInfo.KeyChar.ToString().ToUpper();
            while (selKey != "Y" && selKey != "N"&&selKey!="B")
            {
                Console.Write("请输入正确关键字(Y/N):");
                selKey = Console.ReadKey().KeyChar.ToString().ToUpper();
                Console.WriteLine();
            }
            if (selKey == "Y")
                MD5_Verificate();
            else if (selKey == "B")
                MD5_Build();
            else if (selKey == "N")
                return;
        }
        
        private static void MD5_Build()
        {
            string cmpName = Path.Combine(workDir, COMPONENTNAME);
            Console.Write("正式环境（Y/N）:");
            ConsoleKeyInfo keyInfo = Console.ReadKey();
            Console.WriteLine();
            string key = keyInfo.KeyChar.ToString().ToUpper();
            while (key != "Y" && key != "N")
            {
                Console.Write("请输入正确关键字(Y/N):");
                key= Console.ReadKey().KeyChar.ToString().ToUpper();
                Console.WriteLine();
            }
            // Answering N (not production) passes true, which adds .json and .txt to the hashed
            // extensions.
            environmentSetting(key=="N");
            List<ComponentInfo> components = new List<ComponentInfo>();
            getCmpInfo(workDir, components);
            Component comp = new Component();
            comp.components = components.ToArray();
            // DataContractJsonSerializer writes compact JSON; convertJsonFormat only re-indents
            // it.
            string  text=JsonUtil.Serialize(comp);
            text = convertJsonFormat(text);
            // Overwrites any existing manifest in the working directory.
            File.WriteAllText(cmpName, text);
            Console.WriteLine("文件已输出至{0}中", cmpName);
            Console.WriteLine("输入任意按键退出程序");
            Console.ReadKey();
        }
        /// <summary>
        /// Round-trips the text through Newtonsoft's untyped deserialization and writes it back
        /// with four-space indentation; if the text parses to null it is returned unchanged.
        /// </summary>
        private static string convertJsonFormat(string str)
        {
            JsonSerializer serializer = new JsonSerializer();

            TextReader tr = new StringReader(str);

            JsonTextReader jtr = new JsonTextReader(tr);
            object obj = serializer.Deserialize(jtr);
            if (obj != null)
            {
                StringWriter textWriter = new StringWriter();
                JsonTextWriter jsonWriter = new JsonTextWriter(textWriter)
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    Indentation = 4,
                    IndentChar = ' '
                };
                serializer.Serialize(jsonWriter, obj);
                return textWriter.ToString();
            }
            else
                return str;
        }
        /// <summary>
        /// Depth-first walk: folders recurse when allowDirName passes, and files are kept when
        /// their extension and name pass. Each kept file adds one entry to the shared list, in
        /// enumeration order.
        /// </summary>
        private static void getCmpInfo(string curDirPath,List<ComponentInfo> components)
        {
            string[] results = Directory.GetFileSystemEntries(curDirPath);

            foreach (var result in results)
            {
                FileInfo file = new FileInfo(result);

                // A flag test, so a directory carrying other attributes as well (hidden, read-only,
                // archive) is still scanned.
                if ((file.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    if (allowDirName(result))
                        getCmpInfo(result,components);
                }
                else
                {
                    // Clears only the read-only flag, and does so before the extension filter, so
                    // files never hashed are changed too.
                    if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        file.Attributes &= ~FileAttributes.ReadOnly;
                    if (allowExtensionName(Path.GetExtension(result)))
                    {
                        ComponentInfo cp = new ComponentInfo();
                        #region 获取MD5校验码
                        cp.md5 = getMD5Hash(result);
                        #endregion 
                        // Version encodes the last UTC write time as a number, with date digits
                        // before the point and time-of-day digits after, so a later write yields a
                        // larger value. Formatting and parsing both use the invariant culture, so
                        // the decimal point is '.'.
                        cp.version = double.Parse(file.LastWriteTimeUtc.ToString("yyyyMMdd.HHmmss", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        cp.name = Path.GetFileName(result); //文件名
                        // The ignore test sees only the bare file name, so a fragment such as
                        // vshost drops the file in whatever folder it sits.
                        if (allowComponentNameKey(cp.name))
                        {
                            string newPath = Path.GetDirectoryName(result);
                            // Prefixes each parent folder name until the working directory is
                            // reached, so a.dll inside workDir's plugins\x folder becomes
                            // plugins/x/a.dll with forward slashes.
                            while (!newPath.Equals(workDir))//回溯至根目录
                            {
                                file = new FileInfo(newPath);
                                cp.name = file.Name + "/" + cp.name;
                                newPath = Path.GetDirectoryName(newPath);
                            }
                            Console.Write(cp.name);
                            Console.Write("\t");
                            Console.Write(cp.md5);
                            Console.WriteLine();
                            components.Add(cp);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only the first call takes effect, since the list is kept once built.
        /// </summary>
        private static void environmentSetting(bool isBeta)
        {
            if (allowExList == null)
            {
                allowExList = new List<string>();
                allowExList.Add(".dll");
                allowExList.Add(".config");
                allowExList.Add(".exe");
                if (isBeta)
                {
                    allowExList.Add(".json");
                    allowExList.Add(".txt");
                }
            }
           
        }
        /// <summary>
        /// Entries are substring fragments; components.json keeps the manifest itself out of its
        /// own list.
        /// </summary>
        private static void  ignoreComponentName()
        {
            if (ignoreNameList == null)
            {
                ignoreNameList = new List<string>();
                //匹配部分字符串
                ignoreNameList.Add("vshost");
                ignoreNameList.Add("components.json");
                ignoreNameList.Add("ImgProcess.log");//图像处理日志

            }
        }
        /// <summary>
        /// 设置忽略的文件夹名
        /// </summary>
        private static void ignoreDirectoryName()
        {
            if (ignoreDirList == null)
            {
                ignoreDirList = new List<string>();
                //完全匹配
                ignoreDirList.Add("temp");
                ignoreDirList.Add("logs");
                ignoreDirList.Add("update");
                ignoreDirList.Add("Update");

            }
        }

        private static bool allowComponentNameKey(string name)
        {
            ignoreComponentName(); //先设置好忽略的文件名
            foreach (var key in ignoreNameList)
                if (name.Contains(key)) return false;
            return true;
        }
        /// <summary>
        /// Builds the folder's relative path, such as logs/ or a/logs/, then trims the trailing
        /// slash. It rejects the folder only on an exact match, so only top-level temp, logs,
        /// update and Update are skipped, and a nested a/logs is still scanned.
        /// </summary>
        private static bool allowDirName(string tmpDir)
        {
            ignoreDirectoryName();//设置好忽略文件夹名
            string strName = string.Empty;
            //这里为了避免某些文件夹是 xxxaaa或者是 aaaxxx的情况（包含了updooor）
            while (!tmpDir.Equals(workDir))//回溯至根目录
            {
                FileInfo dir = new FileInfo(tmpDir);
                strName = dir.Name + "/" + strName;
                tmpDir = Path.GetDirectoryName(tmpDir);
            }
            strName = strName.Substring(0, strName.Length - 1);
            return !ignoreDirList.Contains(strName);
        }
        /// <summary>
        /// 允许的文件类型
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static bool allowExtensionName(string ex)
        {
            // Path.GetExtension returns an empty string for a file without an extension, which
            // becomes '.' and never matches; the list lookup is case-sensitive, so .DLL is not
            // kept.
            if (!ex.StartsWith(".")) ex = '.' + ex;
            return allowExList.Contains(ex);
        }
        
        #region  获取校验码
        
        /// <summary>
        /// A local components.json takes precedence. Only when it is absent is the manifest
        /// fetched, from the default URL or, with debug on and a homeUrl set, from homeUrl combined
        /// with csclient and the manifest name.
        /// </summary>
        private static void MD5_Verificate()
        {
            string cmpName = Path.Combine(workDir, COMPONENTNAME);
            if (!File.Exists(cmpName))
            {
                Console.WriteLine("本地未发现组件文件");
                string config = Path.Combine(workDir, CONFIGNAME);
                string url = @"https://updates.example/csclient/components.json";
                if (File.Exists(config))
                {
                    // debug and homeUrl are optional members, so a config lacking them keeps the
                    // default URL.
                    AppConfig appConfig = JsonUtil.Deserialize<AppConfig>(File.ReadAllText(config));
                    if (appConfig.debug && !string.IsNullOrEmpty(appConfig.homeUrl))
                        url = Path.Combine(appConfig.homeUrl, "csclient", COMPONENTNAME);
                }
                downLoadCmpFile(url);
            }
            else
            {
                Console.WriteLine("获取本地组件文件信息");
                string jsonStr=File.ReadAllText(cmpName);
                
                parseJsonInfo(jsonStr);
            }
            Console.WriteLine("输入任意按键退出程序");
            Console.ReadKey();
        }
        
        /// <summary>
        /// Only WebException is caught; on that failure nothing is verified and just a message is
        /// printed.
        /// </summary>
        private static void downLoadCmpFile(string cmpUrl)
        {
            Console.WriteLine("获取组件信息中,请稍后...");
            WebClient downData = new WebClient();
            byte[] pageData = null;
            try
            {
                pageData = downData.DownloadData(cmpUrl);
            }
            catch (WebException)
            {
                // pageData stays null, and the failure is reported below
            }
            if (pageData == null)
            {
                Console.WriteLine("获取组件信息失败");
            }
            else
            {
                Console.WriteLine("已获取组件信息");
                // Decodes as UTF-8, the encoding the build step writes.
                string json= Encoding.UTF8.GetString(pageData);
                parseJsonInfo(json);
            }
        }

        /// <summary>
        /// Entry names are paths relative to workDir. A listed file that exists is rehashed, and a
        /// mismatch is reported only when the manifest carries a non-empty md5, so entries without
        /// one are checked for presence alone. Files present but not listed are not reported.
        /// </summary>
        private static void parseJsonInfo(string json)
        {
            Component comp = JsonUtil.Deserialize<Component>(json);
            //读取更新文件的md5值
            Console.WriteLine("组件校验中...");
            foreach (var comInfo in comp.components)
            {
                string filename = Path.Combine(workDir, comInfo.name);
                if (File.Exists(filename))
                {
                    string md5 = getMD5Hash(filename);
                    // Case-sensitive comparison, matching the uppercase hex that getMD5Hash
                    // produces for both manifest and local file.
                    if (!string.IsNullOrEmpty(comInfo.md5) && !md5.Equals(comInfo.md5))
                        Console.WriteLine("发现不匹配组件,路径:{0}", filename);
                }
                else
                    Console.WriteLine("缺失组件:{0}", filename);
            }
            Console.WriteLine("组件校验已完成");
        }
        /// <summary>
        /// Returns the MD5 as uppercase hex without separators, so bytes 0x0A and 0xFF become 0AFF.
        /// On any exception it prints the message and returns an empty string, which the build
        /// records as the md5 and verification treats as a mismatch against a non-empty value.
        /// </summary>
        private static string getMD5Hash(string pathName)
        {
            string strResult = "";
            byte[] arrbytHashValue;
            System.IO.FileStream oFileStream = null;

            System.Security.Cryptography.MD5CryptoServiceProvider oMD5Hasher =
           new System.Security.Cryptography.MD5CryptoServiceProvider();
            try
            {
                // FileShare.ReadWrite lets files that other processes hold open for writing still
                // be hashed.
                oFileStream = new System.IO.FileStream(pathName, System.IO.FileMode.Open,
                                                    System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                arrbytHashValue = oMD5Hasher.ComputeHash(oFileStream);//计算指定Stream 对象的哈希值
                oFileStream.Close();
                //由以连字符分隔的十六进制数对组成的String，它们表示 value 中的字节
                strResult = System.BitConverter.ToString(arrbytHashValue);
                //替换-
                strResult = strResult.Replace("-", "");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return strResult;

        }
        #endregion

    }
}
