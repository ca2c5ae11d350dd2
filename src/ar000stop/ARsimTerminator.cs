/*
 * Shuts down a simulator whose executables sit in the working path. It signals a named event that
 * the running simulator must already have created, then polls until none of its processes remain.
 * CheckPreConditions must run first: it checks that the instance name file can be read and that
 * the event exists, and it kills matching processes if not. EndARsim then signals every two
 * seconds, and kills what remains after 15 signals. Status records the outcome for the caller to
 * return as an exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace ar000stop
{
    /// <summary>
    /// These numeric values become the process exit code.
    /// </summary>
    public enum StatusCodes
    {
        OK = 0,
        PreconditionsError = 1,
        TimeOutReached = 10,
        NotSet = 99,
    }

    public class ARsimTerminator
    {
        private string _workingPath;
        private List<Process> _relatedProcesses;
        public StatusCodes Status { get; set; }

        private readonly string[] _processNames = { "ar000", "ar000debug", "ar000loader" };

        public ARsimTerminator(string workingPath)
        {
            _workingPath = workingPath;
            _relatedProcesses = new List<Process>();
            // NotSet stays until CheckPreConditions fails or EndARsim finishes.
            Status = StatusCodes.NotSet;
        }

        public bool CheckPreConditions()
        {
            try
            {
                GetInstanceName();
                // The handle is only opened to prove the event exists, so it is closed straight
                // away.
                GetEvent().Close();
            }
            catch (Exception)
            {
                // Any failure, including a missing instance name file, ends the simulator forcibly
                // instead.
                KillRelatedARsimProcesses();
                Status = StatusCodes.PreconditionsError;
                return false;
            }
            return true;
        }

        public void EndARsim()
        {
            int cnt = 0;
            do
            {
                cnt++;
                // The check comes before sending, so at most 15 signals and about 30 seconds of
                // waiting pass before the 16th pass kills the remaining processes.
                if (cnt > 15)
                {
                    KillRelatedARsimProcesses();
                    Status = StatusCodes.TimeOutReached;
                    return;
                }
                SendEvent();
                Thread.Sleep(2000);
            } 
            while (!AllARsimProcessesEnded());

            Status = StatusCodes.OK;                
        }

        private bool AllARsimProcessesEnded()
        {
            RefreshRelatedARsimProcesses();
            return _relatedProcesses.Count == 0;
        }

        private void KillRelatedARsimProcesses()
        {
            RefreshRelatedARsimProcesses();
            foreach (Process process in _relatedProcesses)
            {
                try
                {
                    process.Kill();
                }
                catch(Exception)
                {
                    // do nothing
                }
            }
        }

        private void RefreshRelatedARsimProcesses()
        {
            _relatedProcesses.Clear();
            // loop through process names
            foreach(var name in _processNames)
            {                
                var processesByName = Process.GetProcessesByName(name);
                var fullPath = _workingPath + "\\" + name + ".exe";
                // Matching by full executable path, case-insensitively, ignores same-named
                // processes started from other folders; only the first match per name is kept.
                Process processByPath = processesByName.Where(p => p.MainModule.FileName.ToLower() == fullPath.ToLower())
                                                       .FirstOrDefault();
                if (processByPath != null)
                {
                    _relatedProcesses.Add(processByPath);
                }
            }
        }

        private EventWaitHandle GetEvent()
        {
            // get instance name
            string eventFullName = "AR000End" + GetInstanceName();
            // get event defined by instance name in ar000.exe process            
            EventWaitHandle ev = new EventWaitHandle(false, EventResetMode.AutoReset, eventFullName, out bool newlyCreated);
            // The constructor creates the event when it does not already exist; newlyCreated being
            // true means no simulator instance made it, so a signal would reach nobody.
            if ((ev == null) || newlyCreated)
            {
                throw new Exception("Event AR000End was newly created or null");
            }
            return ev;
        }

        private void SendEvent()
        {
            EventWaitHandle ev = GetEvent();
            // With AutoReset, each Set releases one waiting thread.
            ev.Set();
            ev.Close();
        }
    
        private string GetInstanceName()
        {
            // NUL characters at either end are trimmed before the name is appended to the event
            // name.
            return File.ReadAllText(_workingPath + "\\InstanceName.txt").Trim('\0');
        }

    }
}
