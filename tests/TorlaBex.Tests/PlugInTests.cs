/*
 * Drives the DeleteOldFiles, FileCopyMove, VerifyFileExists and FileRun plug-ins through the
 * Helpers Run call against throwaway folders, then checks what is left on disk and the summary
 * text each run returns. Settings builds a step's "Key=Value" list from a full set of defaults
 * plus test-specific overrides, so every key is passed unless a test strips one out on purpose.
 * Names turns a folder tree into sorted relative paths with forward slashes, so a whole tree can
 * be compared with a literal array. Run's second argument is 1 only in the demo-mode test, which
 * expects the disk to be left as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static TorlaBex.Tests.Helpers;

namespace TorlaBex.Tests
{
    public class PlugInTests
    {
        /// <summary>
        /// Keys are the text before the first '='. An override replaces the default with the same
        /// key or adds a new one: defaults "A=1","B=2" with overrides "B=3","C=4" give A=1, B=3 and
        /// C=4. A string with no '=' makes Substring(0, -1) throw, and a key repeated in the
        /// defaults makes ToDictionary throw.
        /// </summary>
        static string[] Settings(string[] aDefaults, string[] aOverrides)
        {
            var d = aDefaults.ToDictionary(s => s.Substring(0, s.IndexOf('=')));
            foreach (string s in aOverrides)
                d[s.Substring(0, s.IndexOf('='))] = s;
            return d.Values.ToArray();
        }

        /// <summary>
        /// Internal so ServiceTests can build DeleteOldFiles step settings the same way. The
        /// defaults delete files older than five days in the whole tree and remove folders that are
        /// left empty.
        /// </summary>
        internal static string[] DeleteSettings(string strFolder, params string[] aOverrides)
        {
            return Settings(new[] { "DeleteEmptyFolders=True", "ProcessFolder=" + strFolder, "NumDaysDeleteBack=5", "RecurseFolder=True",
                "IncludeFilenames=", "IncludeFolders=", "IncludeExtensions=", "ExcludeFilenames=", "ExcludeFolders=", "ExcludeExtensions=" }, aOverrides);
        }

        /// <summary>
        /// The defaults copy, without moving, files from the last 24 hours over any existing target
        /// file, recursing into subfolders with every filter empty.
        /// </summary>
        static string[] CopySettings(string strFrom, string strTo, params string[] aOverrides)
        {
            return Settings(new[] { "ProcessFolder=" + strFrom, "TargetFolder=" + strTo, "NumHoursBack=24", "OverrideFile=True",
                "MoveFileFlag=False", "CompareEachFile=False", "UseHourSystem=False", "RecurseFolder=True",
                "IncludeFilenames=", "IncludeFolders=", "IncludeExtensions=", "ExcludeFilenames=", "ExcludeFolders=", "ExcludeExtensions=" }, aOverrides);
        }

        /// <summary>
        /// Each path is cut at strFolder.Length + 1, so strFolder must have no trailing separator.
        /// A folder that does not exist makes GetFiles throw, while an empty one gives an empty
        /// array.
        /// </summary>
        static string[] Names(string strFolder)
        {
            return Directory.GetFiles(strFolder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(strFolder.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void DeleteOldFiles_DeletesOldMatchingFilesAndEmptiedFolders()
        {
            string strFolder = NewFolder();
            // Ages are given in hours as these tests use them: 240 hours is past the five-day
            // cutoff and 24 is within it.
            MakeFile(strFolder, "old.log", 24 * 10);
            MakeFile(strFolder, "new.log", 24 * 1);
            MakeFile(strFolder, "keep.txt", 24 * 10);
            // The upper-case .LOG in a subfolder is expected to match the .log filter too, so two
            // files are counted and sub is emptied and removed.
            MakeFile(strFolder, "sub/old2.LOG", 24 * 10);

            string strResult = Run("DeleteOldFiles", 0, DeleteSettings(strFolder, "IncludeExtensions=.log"));

            Assert.Equal(new[] { "keep.txt", "new.log" }, Names(strFolder));
            Assert.False(Directory.Exists(Path.Combine(strFolder, "sub")));
            Assert.Contains("Files Deleted:2", strResult);
            Assert.Contains("Folders Deleted:1", strResult);

            // The process folder itself stays, though its last file goes.
            string strOnlyOld = NewFolder();
            MakeFile(strOnlyOld, "old.log", 24 * 10);
            // There is no filter here, so the only file goes, and DeleteEmptyFolders is still True
            // from the defaults.
            Run("DeleteOldFiles", 0, DeleteSettings(strOnlyOld));
            Assert.True(Directory.Exists(strOnlyOld));
        }

        /// <summary>
        /// Each mask is set as IncludeFilenames for the delete and copy runs, and as the file-name
        /// part of a VerifyFileExists pattern. The expected names show the mask matched against the
        /// name without its extension, ignoring case, so *LOG hits applog but not oldlogs.
        /// </summary>
        [Theory]
        [InlineData("*LOG", "applog.txt")]
        [InlineData("LOG*", "logfile.txt")]
        [InlineData("*LOG*", "applog.txt;logfile.txt;oldlogs.txt")]
        [InlineData("APPLOG", "applog.txt")]
        [InlineData("L*E", "logfile.txt")]
        [InlineData("*", "applog.txt;logfile.txt;oldlogs.txt;other.txt")]
        public void NameMasks_MatchTheSameInEachPlugIn(string strMask, string strMatched)
        {
            // Listed already in sorted order, so aFiles.Except(aExpected), which keeps that order,
            // can be compared directly with Names.
            string[] aFiles = { "applog.txt", "logfile.txt", "oldlogs.txt", "other.txt" };
            string[] aExpected = strMatched.Split(';');

            string strFolder = NewFolder();
            foreach (string f in aFiles) MakeFile(strFolder, f, 24 * 10);
            // Every file is ten days old and folder removal is off, so the files left are exactly
            // those the mask did not match.
            Run("DeleteOldFiles", 0, DeleteSettings(strFolder, "DeleteEmptyFolders=False", "IncludeFilenames=" + strMask));
            Assert.Equal(aFiles.Except(aExpected), Names(strFolder));

            string strFrom = NewFolder(), strTo = NewFolder();
            foreach (string f in aFiles) MakeFile(strFrom, f, 24 * 10);
            Run("FileCopyMove", 0, CopySettings(strFrom, strTo, "IncludeFilenames=" + strMask));
            Assert.Equal(aExpected, Names(strTo));

            // strFrom still holds all four files because the copy did not move them.
            // NumHoursBack=300 covers their 240-hour age, so the verified count equals the number
            // of matches. The pattern's path part is empty and its extension is txt.
            string strResult = Run("VerifyFileExists", 0, "ProcessFolder=" + strFrom, "NumHoursBack=300", "IncludePathsNFilenames=|" + strMask + "|txt");
            Assert.Contains("Files Verified:" + aExpected.Length, strResult);
        }

        [Fact]
        public void DeleteOldFiles_ExcludesFoldersAndExtensionsAndRecursesOnlyWhenAsked()
        {
            string strFolder = NewFolder();
            MakeFile(strFolder, "a.log", 24 * 10);
            MakeFile(strFolder, "b.tmp", 24 * 10);
            MakeFile(strFolder, "keepme/c.log", 24 * 10);
            MakeFile(strFolder, "sub/d.log", 24 * 10);

            // *KEEP* keeps the whole keepme folder, and tmp, given without a dot, keeps b.tmp.
            // a.log and sub/d.log are both old enough to go.
            Run("DeleteOldFiles", 0, DeleteSettings(strFolder, "ExcludeFolders=*KEEP*", "ExcludeExtensions=tmp"));
            Assert.Equal(new[] { "b.tmp", "keepme/c.log" }, Names(strFolder));

            MakeFile(strFolder, "sub/d.log", 24 * 10);
            MakeFile(strFolder, "e.log", 24 * 10);
            // With recursion off, only e.log at the top is deleted. sub/d.log and keepme/c.log
            // stay although neither is excluded.
            Run("DeleteOldFiles", 0, DeleteSettings(strFolder, "RecurseFolder=False", "ExcludeExtensions=tmp"));
            Assert.Equal(new[] { "b.tmp", "keepme/c.log", "sub/d.log" }, Names(strFolder));
        }

        [Fact]
        public void DemoMode_ChangesNothingOnDisk()
        {
            string strFolder = NewFolder();
            MakeFile(strFolder, "sub/old.log", 24 * 10);
            // Demo mode still reports the file it would delete.
            string strResult = Run("DeleteOldFiles", 1, DeleteSettings(strFolder));
            Assert.Equal(new[] { "sub/old.log" }, Names(strFolder));
            Assert.Contains("Files Deleted:1", strResult);

            string strTo = NewFolder();
            // With demo mode, nothing reaches the target and nothing leaves the source, even
            // though this is a move.
            Run("FileCopyMove", 1, CopySettings(strFolder, strTo, "MoveFileFlag=True"));
            Assert.Empty(Names(strTo));
            Assert.Equal(new[] { "sub/old.log" }, Names(strFolder));
        }

        [Fact]
        public void FileCopyMove_CopiesFilesMirroringSubfolders()
        {
            // The target is a subfolder that does not exist yet, so the copy is expected to create
            // it along with sub.
            string strFrom = NewFolder(), strTo = Path.Combine(NewFolder(), "target");
            MakeFile(strFrom, "a.txt", 1);
            MakeFile(strFrom, "sub/b.txt", 1);

            string strResult = Run("FileCopyMove", 0, CopySettings(strFrom, strTo));

            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, Names(strTo));
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, Names(strFrom));
            Assert.Contains("Files Copied:2", strResult);
        }

        [Fact]
        public void FileCopyMove_MoveDeletesTheSource()
        {
            string strFrom = NewFolder(), strTo = NewFolder();
            MakeFile(strFrom, "a.txt", 1);
            string strResult = Run("FileCopyMove", 0, CopySettings(strFrom, strTo, "MoveFileFlag=True"));
            Assert.Equal(new[] { "a.txt" }, Names(strTo));
            Assert.Empty(Names(strFrom));
            Assert.Contains("Deleted source file", strResult);

            // A file that could not be copied keeps its source.
            MakeFile(strFrom, "b.txt", 1);
            // Putting b.txt in the target first, together with OverrideFile=False, makes the copy
            // refuse it.
            MakeFile(strTo, "b.txt", 1);
            Run("FileCopyMove", 0, CopySettings(strFrom, strTo, "MoveFileFlag=True", "OverrideFile=False"));
            Assert.Equal(new[] { "b.txt" }, Names(strFrom));
        }

        [Fact]
        public void FileCopyMove_HourWindowAndCompareEachFileSkipFiles()
        {
            string strFrom = NewFolder(), strTo = NewFolder();
            MakeFile(strFrom, "old.txt", 30);
            MakeFile(strFrom, "new.txt", 10);
            // With UseHourSystem=True and the default NumHoursBack=24, the test expects the
            // 30-hour-old file to be copied and the 10-hour-old one to be left.
            Run("FileCopyMove", 0, CopySettings(strFrom, strTo, "UseHourSystem=True"));
            Assert.Equal(new[] { "old.txt" }, Names(strTo));

            // The target copy is as new and as long as the source: only the changed file goes over.
            File.WriteAllText(Path.Combine(strFrom, "new.txt"), "changed and longer");
            // UseHourSystem is back to False here, and the rewritten new.txt has a fresh write
            // time inside the 24-hour default.
            string strResult = Run("FileCopyMove", 0, CopySettings(strFrom, strTo, "CompareEachFile=True"));
            Assert.Equal("changed and longer", File.ReadAllText(Path.Combine(strTo, "new.txt")));
            Assert.Contains("Files Copied:1", strResult);
        }

        [Fact]
        public void FileRun_RunsTheProgramAndReturnsItsOutput()
        {
            // Depends on an echo program in /bin on the machine running the tests.
            // CaptureOutput=true is what lets the echoed words appear in the result.
            string strResult = Run("FileRun", 0, "ProgramDirectory=/bin", "CaptureOutput=true", "ProgramParameters=hello from torlabex", "ProgramName=echo");
            Assert.Contains("executed successfully", strResult);
            Assert.Contains("hello from torlabex", strResult);
        }

        [Fact]
        public void VerifyFileExists_ReportsPatternsWithNoRecentFile()
        {
            string strFolder = NewFolder();
            MakeFile(strFolder, "app2/daily/app2_backup_1.bak", 2);
            MakeFile(strFolder, "app2/weekly/app2_backup_2.bak", 40);

            // Patterns are separated by ';', and each has a path, file-name and extension part
            // split by '|'. The daily backup, two hours old, is inside the 30-hour window; the
            // weekly one, at 40 hours, is not; and nothing lies under an svn folder. That gives
            // one verified and two missing.
            string strResult = Run("VerifyFileExists", 0, "ProcessFolder=" + strFolder, "NumHoursBack=30",
                "IncludePathsNFilenames=*daily*|app2_backup*|.bak;*weekly*|*backup*|bak;*svn*|*|*");

            Assert.Contains("Files Verified:1", strResult);
            Assert.Contains("Files Missing:2", strResult);
            // The report shows each pattern upper-cased.
            Assert.Contains("File Missing.  Pattern: [*WEEKLY*|*BACKUP*|BAK]", strResult);
            Assert.Contains("File Missing.  Pattern: [*SVN*|*|*]", strResult);
        }

        [Fact]
        public void MissingProcessFolderOrSetting_FailsTheStep()
        {
            string strMissing = Path.Combine(NewFolder(), "missing");
            string strFolder = NewFolder();
            // Assert.Throws<Exception> passes only for an exception of exactly type Exception, not
            // a subclass. The cases are a missing process or source folder, a dropped
            // IncludeFolders, TargetFolder or IncludePathsNFilenames setting, a program that does
            // not exist, and FileRun without CaptureOutput.
            Assert.Throws<Exception>(() => Run("DeleteOldFiles", 0, DeleteSettings(strMissing)));
            Assert.Throws<Exception>(() => Run("DeleteOldFiles", 0, DeleteSettings(strFolder).Where(s => !s.StartsWith("IncludeFolders")).ToArray()));
            Assert.Throws<Exception>(() => Run("FileCopyMove", 0, CopySettings(strMissing, strFolder)));
            Assert.Throws<Exception>(() => Run("FileCopyMove", 0, CopySettings(strFolder, strFolder).Where(s => !s.StartsWith("TargetFolder")).ToArray()));
            Assert.Throws<Exception>(() => Run("VerifyFileExists", 0, "ProcessFolder=" + strMissing, "NumHoursBack=1", "IncludePathsNFilenames=*|*|*"));
            Assert.Throws<Exception>(() => Run("VerifyFileExists", 0, "ProcessFolder=" + strFolder, "NumHoursBack=1"));
            Assert.Throws<Exception>(() => Run("FileRun", 0, "ProgramDirectory=/bin", "CaptureOutput=true", "ProgramParameters=", "ProgramName=no-such-program"));
            Assert.Throws<Exception>(() => Run("FileRun", 0, "ProgramDirectory=/bin", "ProgramParameters=", "ProgramName=echo"));
        }
    }
}
