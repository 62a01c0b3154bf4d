// Stand-in for the two installers that 007 SetupETEng launches, files\UpdPack.exe and
// files\Setup.exe (the same program under both names). It only records how it was called: one
// line "<time> <its file name> [arg] [arg] ..." appended to installers.log beside itself.
using System;
using System.IO;
using System.Linq;

namespace Installer
{
  internal static class Program
  {
    private static void Main(string[] args)
    {
      string self = Environment.GetCommandLineArgs()[0];
      string line = string.Format("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, Path.GetFileName(self),
                                  string.Join(" ", args.Select(a => "[" + a + "]")));
      File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installers.log"), line + Environment.NewLine);
    }
  }
}
