// Stand-in for B&R ARsim (ar000.exe, the Automation Runtime simulation), a host program that is
// not available here and is not rebuilt. It plays only the part ar000stop relies on: it leaves the
// instance name, '\0'-padded, in InstanceName.txt beside ar000stop and holds the named event
// AR000End<instance>. Mono keeps named events inside one process, so it runs ar000stop's own Main
// in this process (in another AppDomain) and prints the exit code and event state that came back.
// Usage: mono ar000.exe <path of ar000stop.exe> <instance name>
using System;
using System.IO;
using System.Threading;

namespace ARsim
{
    class Program
    {
        static int Main(string[] args)
        {
            string exe = args[0], name = args[1];
            File.WriteAllText(Path.GetDirectoryName(exe) + "\\InstanceName.txt", name.PadRight(64, '\0'));
            using (var ev = new EventWaitHandle(false, EventResetMode.AutoReset, "AR000End" + name))
            {
                int code = AppDomain.CreateDomain("ar000stop").ExecuteAssembly(exe);
                Console.WriteLine("ar000stop exit code: " + code);
                Console.WriteLine("AR000End" + name + " set: " + ev.WaitOne(0));
                return code;
            }
        }
    }
}
