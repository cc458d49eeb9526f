using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Wormhole.Common;
using Wormhole.ServiceEngine;

namespace Wormhole.Tests
{
    /// <summary>
    /// A master folder naming one module of two source folders, and the engine started on it as the service host starts it.
    /// </summary>
    public sealed class EngineHarness : IDisposable
    {
        public const string Root = "/tmp/wh-test";
        public static readonly string SourceA = Root + "/src/docs";
        public static readonly string SourceB = Root + "/src/notes";
        public static readonly string Dest = Root + "/dest";
        public Engine Engine = new Engine();
        public readonly string ModuleName;

        public EngineHarness(string MirrorFolder = "", Lannoto.MailNotification.XMLNotificationSettings Mail = null, int ReverseDeltaMB = -1, string ModuleName = "Documents")
        {
            this.ModuleName = ModuleName;
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            if (Directory.Exists(XMLMasterFile.GetMasterPath())) Directory.Delete(XMLMasterFile.GetMasterPath(), true);
            Directory.CreateDirectory(SourceA + "/sub");
            Directory.CreateDirectory(SourceB);
            Directory.CreateDirectory(Dest);
            File.WriteAllText(SourceA + "/a.txt", "version 1");
            File.WriteAllText(SourceA + "/sub/b.txt", "bee");
            File.WriteAllText(SourceB + "/c.txt", "sea");
            XMLMaster master = new XMLMaster();
            master.DeviceID = Dest;
            master.ProcessName = "tester";
            master.ProcessID = "1";
            master.rDeviceID = MirrorFolder;
            master.rFrequencyHour = -1;
            master.LogTraces = 1;
            XMLModule module = new XMLModule();
            module.ModuleName = ModuleName;
            module.Frequency = Definitions.Frequencies.None;
            module.Details.ReverseDelta = ReverseDeltaMB;
            module.IncludeList.Add(new XMLInclude { Path = SourceA });
            module.IncludeList.Add(new XMLInclude { Path = SourceB });
            master.ModuleList.Add(module);
            XMLMasterFile.SetDocument(ref master);
            if (Mail != null)
            {
                Lannoto.MailNotification.XMLNotificationSettings.Serialize(Mail, Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification", "XMLMailNotificationSettings.dat"));
            }
            Call("OnStart", new object[] { new string[0] });
        }

        /// <summary>
        /// Stops the engine and starts a new one on the same master folder, as after a reboot; WhileStopped may change the folder.
        /// </summary>
        public void Restart(Action WhileStopped = null)
        {
            Call("OnStop");
            WhileStopped?.Invoke();
            Engine = new Engine();
            Call("OnStart", new object[] { new string[0] });
        }

        public object Call(string Method, params object[] Args)
        {
            return typeof(Engine).GetMethod(Method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(Engine, Args);
        }

        public T Field<T>(object Owner, string Name)
        {
            return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Owner);
        }

        public ModuleManager Module
        {
            get { return Field<List<ModuleManager>>(Engine, "ModuleManagerList")[0]; }
        }

        /// <summary>
        /// The copy of the first source folder in Latest.
        /// </summary>
        public string Latest
        {
            get { return Module.InternalModule.IncludeList[0].LatestDestPath + SourceA; }
        }

        /// <summary>
        /// A manual backup, as the manager asks for it; returns when the job loop has run it.
        /// </summary>
        public void Backup()
        {
            Module.Activate(Definitions.ModuleActions.Backup);
            for (int i = 0; i < 240 && Module.DoBackupNow; i++) Thread.Sleep(250);
            Thread.Sleep(500);
        }

        /// <summary>
        /// A first backup, then a.txt changed and NewFile written in a second; returns the first's time.
        /// </summary>
        public DateTime TwoBackups(string NewFile)
        {
            Backup();
            DateTime first = Results().Last().SnapshotTime;
            File.WriteAllText(SourceA + "/a.txt", "version 2");
            File.WriteAllText(NewFile, "new");
            Thread.Sleep(1500);
            Backup();
            return first;
        }

        public List<XMLResults> Results()
        {
            XMLResultsCollection results = new XMLResultsCollection();
            string file;
            Exception ex;
            XMLResultsCollectionFile.GetDocument(ref results, ModuleName, -1, out file, out ex);
            return results.ResultsList;
        }

        public void Dispose()
        {
            Call("OnStop");
        }
    }
}
