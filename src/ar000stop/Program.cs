/*
 * Stops the simulator installed beside this executable and returns the terminator's status as the
 * exit code: 0 on success, 1 when preconditions fail, 10 on timeout.
 */
using System;
using System.IO;
using System.Reflection;

namespace ar000stop
{
    class Program
    {       
        
        static int Main(string[] args)
        {                        
            try
            {
                ARsimTerminator terminator = new ARsimTerminator(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                if (!terminator.CheckPreConditions())
                {
                    return (int)terminator.Status;
                }
                terminator.EndARsim();

                return (int)terminator.Status;
            }
            catch (Exception)
            {
                // Exceptions escaping the terminator, such as the event vanishing between signals,
                // give exit code 99.
                return (int)StatusCodes.NotSet;
            }
        }
    }
}
