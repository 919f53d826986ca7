// Stand-in for both the launcher's patcher (rob_launcher_patcher.exe) and the game executable
// (GameProcessName): it records its own file name and its arguments, on standard output and, when
// ROB_STANDIN_RECORD names a file, as a line appended to that file.
using System;
using System.IO;
using System.Reflection;

namespace RenroZo.Stubs
{
    public static class RobStandIn
    {
        public static readonly string RecordVariable = "ROB_STANDIN_RECORD";

        public static void Main(string[] args)
        {
            string line = string.Format("{0} {1}", Path.GetFileName(Assembly.GetEntryAssembly().Location), string.Join(" ", args));
            Console.WriteLine(line);

            string recordPath = Environment.GetEnvironmentVariable(RecordVariable);
            if (false == string.IsNullOrEmpty(recordPath))
            {
                File.AppendAllText(recordPath, line + Environment.NewLine);
            }
        }
    }
}
