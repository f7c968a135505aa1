/*
 * Returns a file's `FileVersion` string.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace 会员管理系统.Class
{
    class GetFileVer
    {
        public static string fileVer(string path)
        {
            FileInfo FVersion = null;
            try
            {
                FVersion = new FileInfo(path);
            }
            catch (Exception err)//抛出异常
            {
                // On failure it returns a message string instead of a version.
                return err.Message;//返回异常消息
            }
            if (FVersion != null && FVersion.Exists)//如果父串不为空并且文件存在
            {
                //返回文件的属性
                FileVersionInfo v = FileVersionInfo.GetVersionInfo(path);
                return v.FileVersion;
            }
            else
                return "指定的文件路径不正确!";
        }
    }
}
