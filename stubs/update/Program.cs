// Stand-in for update.exe, the separate updater: takes the downloaded version list as the local one.
// The real updater's own file downloads are not this project's.
using System.IO;

internal static class Program
{
    static void Main()
    {
        File.Copy("NewUpdList.xml", "updlist.xml", true);
    }
}
