/*
 * Tests run ARsimTerminator against a fresh temp folder holding InstanceName.txt and, in one case,
 * the named event AR000End plus the instance name, calling CheckPreConditions before EndARsim.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ar000stop.Tests
{
    public class ARsimTerminatorTests
    {
        /// <summary>
        /// A GUID-named temp folder keeps each test's InstanceName.txt separate.
        /// </summary>
        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void StopSetsTheInstanceEventAndEndsOK()
        {
            string folder = NewFolder();
            string name = "sim" + Guid.NewGuid().ToString("N");
            // The trailing '\0' padding must not stop the terminator from finding the event.
            File.WriteAllText(folder + "\\InstanceName.txt", name + "\0\0\0\0");
            using (var ev = new EventWaitHandle(false, EventResetMode.AutoReset, "AR000End" + name))
            {
                var terminator = new ARsimTerminator(folder);
                Assert.True(terminator.CheckPreConditions());
                terminator.EndARsim();
                Assert.Equal(StatusCodes.OK, terminator.Status);
                // WaitOne(0) checks the auto-reset event without blocking; true means EndARsim
                // signalled it.
                Assert.True(ev.WaitOne(0));
            }
        }

        [Fact]
        public void MissingInstanceFileOrEventIsPreconditionsError()
        {
            string noFile = NewFolder();
            string noEvent = NewFolder();
            // This folder has the file, but no event exists under that name.
            File.WriteAllText(noEvent + "\\InstanceName.txt", "sim" + Guid.NewGuid().ToString("N"));
            foreach (string folder in new[] { noFile, noEvent })
            {
                var terminator = new ARsimTerminator(folder);
                Assert.False(terminator.CheckPreConditions());
                Assert.Equal(StatusCodes.PreconditionsError, terminator.Status);
            }
        }
    }
}
