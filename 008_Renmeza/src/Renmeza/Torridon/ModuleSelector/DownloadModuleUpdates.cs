/*
 * Downloads a module update package from its link into the given folder. The local file name is
 * taken from the link's last path segment, and a fixed default name is used when no usable name
 * remains.
 */
using System;
using System.IO;
using System.Net;

namespace Renmeza.Torridon.ModuleSelector
{
    class DownloadModuleUpdates
    {
        internal static void DownloadUpdate(ModuleUpdateInfo Update, string Path)
        {
            string temp = Update.PackageLink;
            int linkLength = temp.LastIndexOf('/');
            string FileName;

            if (linkLength != 0)
            {
                FileName = temp.Substring(linkLength + 1);
                FileName = FileName.Replace("%20", " ");
                // Keeps only the final name segment, so Combine gets a bare name. For example,
                // ".../Pack%20v2.zip" becomes "Pack v2.zip".
                FileName = System.IO.Path.GetFileName(FileName);
                if (string.IsNullOrEmpty(FileName) || FileName == "." || FileName == "..")
                    FileName = "Module Update Pack.zip";
            }
            else
            {
                FileName = "Module Update Pack.zip";
            }

            WebClient client = new System.Net.WebClient();
            client.DownloadFile(temp, System.IO.Path.Combine(Path, FileName));
        }
    }
}
