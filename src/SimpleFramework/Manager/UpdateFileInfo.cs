/*
 * Holds the URL, size and MD5 value of one file to update; the constructor only copies its three
 * arguments.
 */
using UnityEngine;
using SimpleFramework.Manager;

namespace SimpleFramework.Manager
{
    public class UpdateFileInfo
    {
        public string url;
        public double size;
        public string md5;

        public UpdateFileInfo(string url, double size, string md5)
        {
            this.url = url;
            this.size = size;
            this.md5 = md5;
        }
    }
}
