/*
 * Holds the agent's backup jobs and its retry settings, with the registry as the lasting store and
 * a Hashtable as the working copy. initialize clears the table and reloads both the settings and
 * every job subkey. addJob and deleteJob update the table and the registry together, and the
 * RemoteAddress setter writes through only when the value changes. Attempts, AttemptInterval and
 * RemoteAddress stay at zero and null until initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.Win32;
namespace RalraLin.BackupAgent
{
    /// <summary>
    /// Keeps backup jobs in memory keyed by job name and mirrors each one as a subkey under
    /// SOFTWARE\RalraLin\BackupAgent\Jobs in HKLM.
    /// </summary>
    public class JobManager
    {
        public const string JOB_SUBKEY = "Jobs";
        public const string REGISTRY_SUBKEY = @"SOFTWARE\RalraLin\BackupAgent";

        private int attempts;
        private int interval;
        private string remoteAddress;

        /// <summary>
        /// Keys are job names and values are BackupJob objects. Assigning by key replaces a job
        /// with the same name instead of adding a second one.
        /// </summary>
        private Hashtable jobs = new Hashtable();

        public void addJob(string jobname, string jobType)
        {
            // A null source list leaves the new job's default Sources in place.
            this.addJob(jobname, jobType, null, true);
        }

        public void addJob(string jobName, string jobType, bool enabled)
        {
            this.addJob(jobName, jobType, null, enabled);
        }

        public void addJob(string jobName, string jobType, List<string> sourceDirectories, bool enabled)
        {
            BackupJob job = new BackupJob();
            job.Name = jobName;
            job.Type = jobType;
            job.Enabled = enabled;

            if (sourceDirectories != null)
                job.Sources = sourceDirectories;

            // Each CreateSubKey opens its level or creates it if missing, so this works on a
            // machine with no agent keys yet. Any registry failure throws before the table at the
            // end is touched.
            RegistryKey jobKey = Registry.LocalMachine.CreateSubKey(JobManager.REGISTRY_SUBKEY)
                      .CreateSubKey(JOB_SUBKEY).CreateSubKey(jobName);
            jobKey.SetValue("Type", jobType, RegistryValueKind.String);
            // A bool written as DWord is stored as 1 or 0, which loadJobsFromRegistry reads back
            // with an int cast and compares with 1.
            jobKey.SetValue("Enabled", enabled, RegistryValueKind.DWord);
            
            // The sources of an earlier addJob under this name go first, so none outlive it.
            foreach (string name in jobKey.GetValueNames())
                if (name.StartsWith("Source"))
                    jobKey.DeleteValue(name);

            if (sourceDirectories != null)
            {
                // Values are numbered from zero, so three directories become Source0, Source1 and
                // Source2.
                for (int i = 0; i < sourceDirectories.Count; i++) 
                    jobKey.SetValue("Source" + i, sourceDirectories[i], RegistryValueKind.String);
            }

            this.jobs[jobName] = job;
        }

        public void deleteJob(string name)
        {
            // Hashtable.Remove ignores an unknown name, but DeleteSubKey throws when the subkey is
            // missing, after the table entry is already gone.
            this.jobs.Remove(name);
            Registry.LocalMachine.CreateSubKey(JobManager.REGISTRY_SUBKEY)
                .CreateSubKey(JOB_SUBKEY).DeleteSubKey(name);
        }

        public BackupJob getJob(string name)
        {
            // The Hashtable indexer gives null for an unknown name, so the result is null then.
            return (BackupJob) jobs[name];
        }

        public List<BackupJob> getJobs()
        {
            // The list follows the Hashtable's own order, not insertion order or name order.
            List<BackupJob> jobList = new List<BackupJob>();
            foreach (BackupJob job in jobs.Values)
            {
                jobList.Add(job);
            }
            return jobList;
        }

        public void initialize()
        {
            // Clearing first drops jobs removed from the registry since the last load. If the load
            // stops partway, the table holds only the jobs read before that point.
            jobs.Clear();
            loadJobsFromRegistry();
        }

        private void loadJobsFromRegistry()
        {
            try
            {
                // CreateSubKey creates the key if it is missing, so a first run loads no jobs and
                // uses the default settings.
                RegistryKey backup = Registry.LocalMachine.CreateSubKey(REGISTRY_SUBKEY);

                remoteAddress = safeGetValueString(backup, "RemoteAddress");

                string attemptString = safeGetValueString(backup, "Attempts");

                string intervalString = safeGetValueString(backup, "Interval");

                //now make sure they are not empty and make them ints

                try
                {
                    // Parse throws on null or non-numeric text, so a missing or bad Attempts value
                    // becomes 5, and Interval below becomes 30.
                    attempts = Int32.Parse(attemptString);
                }
                catch 
                {
                    attempts = 5;
                }

                try
                {
                    interval = Int32.Parse(intervalString);
                }
                catch
                {
                    interval = 30;
                }

                //get the folder jobs

                RegistryKey jobsFolder = backup.CreateSubKey(JOB_SUBKEY);
                
                // Every subkey under Jobs is read as one job, and its name becomes the job name.
                foreach (string jobname in jobsFolder.GetSubKeyNames())
                {
                    
                    RegistryKey job = jobsFolder.CreateSubKey(jobname);
                    
                    List<string> sources = new List<string>();
                    BackupJob newJob = new BackupJob();
                    newJob.Name = jobname;
                    // This is null when the Type value is missing, and the null check below keeps
                    // BackupType from being used in that case.
                    newJob.Type = (string)job.GetValue("Type");

                    // A missing Enabled value counts as disabled. The unboxing cast needs a DWord,
                    // so a differently typed value throws and stops the whole load.
                    int enabled = (int)job.GetValue("Enabled", 0);
                    
                    if (enabled == 1)
                        newJob.Enabled = true;
                    else
                        newJob.Enabled = false;

                    // Sources are only read for Directory jobs, and other types keep the job's default
                    // Sources.
                    if (newJob.Type  != null && newJob.BackupType == BACKUP_TYPE.Directory)
                    {
                        foreach (string s in job.GetValueNames())
                        {
                            // Any value whose name starts with Source is taken, in the order the
                            // registry lists them. The number in the name is not parsed.
                            if (s.StartsWith("Source"))
                            {
                                string path = (string)job.GetValue(s);
                                sources.Add(path);
                            }
                        }

                        newJob.Sources = sources;
                    }

                    jobs[jobname] = newJob;
                }
            }
            catch (Exception)
            {
                //this is an unrecoverable exception
            }
        }

        /// <summary>
        /// Returns null for a null key, a null name or a missing value. A value that is not a
        /// string makes the cast throw, and loadJobsFromRegistry's outer catch ends the load there.
        /// </summary>
        private string safeGetValueString(RegistryKey registryKey, string keyName)
        {
            string returnVal = null;
            if (registryKey != null && keyName != null)
            {
                Object o = registryKey.GetValue(keyName);
                if (o != null)
                    returnVal = (string)o;
            }
            return returnVal;
        }

        public int AttemptInterval
        {
            // Holds 30 when the registry value was missing or not a number.
            get { return interval; }
        }

        public int Attempts
        {
            get { return attempts; }
        }

        public int Count
        {
            get { return jobs.Values.Count; }
        }

        public string RemoteAddress
        {
            get { return remoteAddress; }
            set 
            {
                // Setting the current value again skips the registry write. The first set after a
                // load that found no value always writes.
                if (remoteAddress == null || !remoteAddress.Equals(value))
                {
                    remoteAddress = value;
                    Registry.LocalMachine.CreateSubKey(REGISTRY_SUBKEY)
                        .SetValue("RemoteAddress", remoteAddress, RegistryValueKind.String);
                }
            }
        }
    }
}
