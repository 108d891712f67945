/*
 * Turns a file or folder name into an extension string through FileInfo, with or without the
 * leading dot, and substitutes a fixed placeholder when no extension exists.
 */
using Logger;
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace FbsWrapper
{
    class SystemIcon
    {
        private string cachePath = null;
        /// <summary>
        /// 获取文件/文件夹的扩展名
        /// </summary>
        /// <param name="name">文件或者文件夹名称</param>
        /// <param name="withDot">扩展名前是否包含 "."</param>
        private string GetExtension(string name, bool withDot)
        {
            FileInfo fileInfo = new FileInfo(name);
            if (withDot)
            {
                return fileInfo.Extension;
            }
            else if (fileInfo.Extension.StartsWith("."))
            {
                // For example, "report.pdf" gives "pdf".
                return fileInfo.Extension.Substring(1);
            }
            else if (fileInfo.Extension == string.Empty)
            {
                // Reached only when withDot is false; "readme" gives the placeholder, while
                // withDot true gives an empty string.
                return "unkown_type";
            }
            else
            {
                return fileInfo.Extension;
            }
        }
    }
}
