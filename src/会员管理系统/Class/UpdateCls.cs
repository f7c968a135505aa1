/*
 * Holds static helpers for the update flow: a connectivity check, a version string built from an
 * update-list XML, and a downloader. The downloader returns `ok` or an error message, and the
 * caller compares that result.
 */
using System;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace 会员管理系统.Class
{
    public class UpdateCls
    {
        /// <summary>
        /// The description argument is passed by value as 0, so only the returned flag is used.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(int Description, int ReservedValue);

        public static bool IsConnectInternet()
        {
            int Description = 0;
            return InternetGetConnectedState(Description, 0);
        }
        /// <summary>
        /// Appends the `Ver` attribute of every `File` element under a `Files` grandchild-level
        /// parent, in document order, with no separator. For example, `Ver="1.2"` followed by
        /// `Ver="3"` gives `1.23`. A missing file or a missing `Ver` attribute throws.
        /// </summary>
        public static string getLocalXml(string path)
        {
            string verall = "";

            XDocument xDoc = XDocument.Load(path);
            XElement root = xDoc.Root;
            var labels = root.Elements();
            foreach (var xx in labels)
            {
                foreach (var cc in xx.Elements())
                {
                    if (cc.Name == "File")
                    {
                        // `cc.Parent` is always `xx` here, so this tests the name of the
                        // second-level element.
                        if (cc.Parent.Name == "Files")
                            verall += cc.Attribute("Ver").Value;
                    }
                }
            }
            return verall;
        }
        public static string DownLoadFile(string srcFile, string destFile)
        {
            // When offline, it returns a message without making a request.
            if (!UpdateCls.IsConnectInternet())
            {
                return "网络链接异常！";
            }
            WebResponse wResp = null;
            try
            {


                WebRequest wReq = WebRequest.Create(srcFile);// 创建HttpWebrequest对象 

                wResp = wReq.GetResponse();// 获取HttpWebResponse对象


                Stream respStream = null;

                long totalLength = wResp.ContentLength;  // 需要下载的总长度，未知时为 -1
                // `ContentLength` is -1 when unknown, which gives an empty buffer that is replaced
                // below.
                Byte[] downBytes = new byte[Math.Max(totalLength, 0)]; // 用来存储下载的字节
                long lastLength = totalLength;  //没有读取的数据长度
                // `CSize` starts at the whole remaining length and shrinks with each read, so no
                // read goes past the end of the buffer.
                int CSize = lastLength > int.MaxValue ? int.MaxValue : downBytes.Length; // 每次读取的大小
                int startPos = 0; // 开始点

                System.Threading.Thread.Sleep(10);
                respStream = wResp.GetResponseStream();
                if (totalLength < 0) //长度未知时读到流结束
                {
                    MemoryStream ms = new MemoryStream();
                    respStream.CopyTo(ms);
                    downBytes = ms.ToArray();
                }

                // With an unknown length, `lastLength` is -1 and this loop is skipped.
                while (lastLength > 0) //当没有读取完时继续读取
                {
                    int length = respStream.Read(downBytes, startPos, CSize);
                    // If the stream ends before `ContentLength` bytes arrive, it returns a message
                    // and leaves the file unwritten.
                    if (length <= 0)
                    {
                        return "下载不完整！";
                    }
                    startPos += length;
                    lastLength -= length;
                    CSize -= length;
                }

                // `FileMode.Create` overwrites an existing file.
                using (FileStream fs = new FileStream(destFile, FileMode.Create, FileAccess.Write)) //创建写入文件 
                    fs.Write(downBytes, 0, downBytes.Length);//写入文件

                respStream.Close();
                return "ok";
            }
            catch (Exception err)
            {
                // Exceptions become the returned message, and `finally` closes the response on
                // every path.
                return err.Message;
            }
            finally
            {
                if (wResp != null)
                    wResp.Close();
            }
        }


    }
}
