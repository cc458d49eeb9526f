/*
 * These tests check the Common pieces without a running engine. They cover enum aliases shared by
 * writers and readers, a master document and a results entry written to and read back from the
 * master folder, encrypted change-log lines and credential files, and time-stamped history names.
 * The tests that touch the master folder delete and rewrite files in it, so they belong to the
 * same collection as the engine tests. The assembly also turns off parallel test runs.
 */
using System;
using System.IO;
using Wormhole.Common;
using Wormhole.Common.Security;
using Xunit;

namespace Wormhole.Tests
{
    /// <summary>
    /// Classes in the "master folder" collection share one on-disk master folder, and xUnit runs
    /// the tests of one collection one after another.
    /// </summary>
    [Collection("master folder")]
    public class CommonTests
    {
        [Fact]
        public void SpellingsThatWritersAndReadersShareCompareEqual()
        {
            // Each pair is two spellings of one value, so a result written under one name compares
            // equal to a check written under the other. DELETED is asserted to be a different
            // value from Successful.
            Assert.Equal(Definitions.OperationResults.Success, Definitions.OperationResults.Successful);
            Assert.Equal(Definitions.OperationResults.COMPLETE, Definitions.OperationResults.Successful);
            Assert.Equal(Definitions.OperationResults.Aborted, Definitions.OperationResults.Unsuccessful);
            Assert.NotEqual(Definitions.OperationResults.DELETED, Definitions.OperationResults.Successful);
            Assert.Equal(Definitions.ReturnResult.FAIL, Definitions.ReturnResult.Failure);
            Assert.Equal(Definitions.ReturnResult.SUCCEEDED, Definitions.ReturnResult.SUCCESS);
            Assert.Equal(0, (int)Definitions.ReturnResult.FALSE);
            Assert.Equal(Definitions.TreeViewOperations.NEW, Definitions.TreeViewOperations.ADD);
            // A log line built from DELETED must read "TVO: DELETE". So DELETED not only shares
            // DELETE's value but also formats under that name.
            Assert.Equal("TVO: DELETE", "TVO: " + Definitions.TreeViewOperations.DELETED);
            Assert.Equal(Definitions.GlobalStatus.Maintenance, Definitions.GlobalStatus.EngineMaintenance);
        }

        [Fact]
        public void MasterAndResultsRoundTripThroughTheMasterFolder()
        {
            XMLMaster master = new XMLMaster();
            master.DeviceID = "/tmp/dest";
            XMLModule module = new XMLModule();
            module.ModuleName = "Round";
            module.IncludeList.Add(new XMLInclude { Path = "/tmp/src" });
            module.Schedules.Add(new Schedule { ScheduleType = Definitions.ScheduleType.MAINTENANCE, StartHour = 3 });
            master.ModuleList.Add(module);
            Assert.Equal(Definitions.ReturnResult.Success, XMLMasterFile.SetDocument(ref master));
            XMLMaster read;
            Assert.Equal(Definitions.ReturnResult.Success, XMLMasterFile.GetDocument(out read));
            Assert.Equal("/tmp/src", read.ModuleList[0].IncludeList[0].Path);
            Assert.Equal(3, read.ModuleList[0].Schedules[0].StartHour);
            XMLMaster clone = new XMLMaster();
            // Renaming the clone's module must leave the source untouched, which shows that Clone
            // copies the module list rather than sharing it.
            XMLMaster.Clone(ref read, ref clone);
            clone.ModuleList[0].ModuleName = "Other";
            Assert.Equal("Round", read.ModuleList[0].ModuleName);

            // Old results for "Round" are removed first, so the result added below is
            // ResultsList[0] when the file is read back.
            XMLResultsCollectionFile.DeleteAllResultsFiles("Round");
            Exception ex;
            XMLResults result = new XMLResults { SnapshotTime = new DateTime(2026, 1, 2, 3, 4, 5), SnapshotResult = Definitions.OperationResults.Successful, SnapshotDuration = TimeSpan.FromSeconds(90) };
            // The test expects false from this add, and the entry is then read back from the
            // module's results file.
            Assert.False(XMLResultsCollectionFile.AddResult(ref result, "Round", out ex));
            XMLResultsCollection results = new XMLResultsCollection();
            string file;
            XMLResultsCollectionFile.GetDocument(ref results, "Round", -1, out file, out ex);
            // The 90-second duration and the result both survive the round trip. The stored
            // Successful compares equal to Success because the two are aliases.
            Assert.Equal(TimeSpan.FromSeconds(90), results.ResultsList[0].SnapshotDuration);
            Assert.Equal(Definitions.OperationResults.Success, results.ResultsList[0].SnapshotResult);
        }

        [Fact]
        public void ChangeLogLinesAndCredentialsAreEncryptedAndReadBack()
        {
            // A sample change-log line: an action, the path and a time stamp, separated by '>'.
            string line = "Changed>/home/u/a.txt>2026-01-02 03-04-05";
            string key = Wormhole.Common.Properties.FileNames.Default.ENCRYPTION_KEY;
            string secret = GeneralEncryption.Encrypt(line, key);
            Assert.NotEqual(line, secret);
            Assert.Equal(line, GeneralEncryption.Decrypt(secret, key));

            string path = Path.Combine(Path.GetTempPath(), "wh-credentials.dat");
            XMLCredentialManager credentials = new XMLCredentialManager();
            credentials.Credentials.Add(new XMLCredentialManagerEntry { NetworkPath = @"\\nas\share", UserName = "u", PasswordEncrypted = XMLCredentialManagerEntry.EncryptPassword("pw-123") });
            XMLCredentialManager.EncryptAndSerialize(credentials, path);
            // The whole credentials file is encrypted, not only the password, since the share name
            // "nas" does not appear in the file's text.
            Assert.DoesNotContain("nas", File.ReadAllText(path));
            XMLCredentialManagerEntry read = XMLCredentialManager.DecryptAndDeserialize(path).Credentials[0];
            Assert.Equal("pw-123", XMLCredentialManagerEntry.DecryptPassword(read.PasswordEncrypted));
        }

        [Fact]
        public void HistoryNamesCarryTheirSnapshotTime()
        {
            DateTime time = new DateTime(2026, 5, 6, 7, 8, 9);
            // The name has two dots, so the stamp must be added and removed without splitting at
            // the first dot. A name that has no stamp yields DateTime.MinValue.
            string stamped = WhCopyUtilities.AddTimeStamp("report.v2.txt", "alt", time);
            Assert.Equal(time, WhCopyUtilities.ReturnTimeStamp(stamped));
            Assert.Equal("report.v2.txt", WhCopyUtilities.RemoveTimeStamp(stamped));
            Assert.Equal(DateTime.MinValue, WhCopyUtilities.ReturnTimeStamp("report.v2.txt"));
        }
    }
}
