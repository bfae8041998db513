/*
 * Copies files from a source folder tree into a matching tree under a target folder, and can
 * delete each source file after it is copied, all as a plugin run by a job. Execute reads the
 * settings from the plugin's XML text and checks both root folders. WalkDirectoryTree then visits
 * the folders and hands each file to ProcessFile, which runs the include and exclude filters
 * (FileIsIncluded, FileIsNotExcluded, ArrayCompare, determinemask), then the change and age tests,
 * and finally CopyMoveTheFile. Settings, counters and the two report builders are fields that
 * Execute resets at its start, so the private methods depend on values set during the current
 * Execute call. Concurrent calls on one instance would share these fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel.Composition;
using TorlaBex.Library.ModelsDB;
using TorlaBex.Library.Interfaces;
using TorlaBex.Library.MEF;
using TorlaBex.Library.XML;
using TorlaBex.Library.Enums;

namespace TorlaBex.impFileSynch
{
    /// <summary>
    /// MEF exports this class under the IExecute contract, and the host can pick it by the
    /// PlugInType and Version metadata.
    /// </summary>
    [Export(typeof(IExecute))]
    [ExportMetadata("PlugInType", "FileCopyMove"),ExportMetadata("Version", 1)]
    public class piFileSynch : IExecute
    {
        private string _name = null;
        /// <summary>
        /// Each upper-cased mask array is filled by Execute from the matching semicolon list, and
        /// ArrayCompare reads it; an empty setting becomes an array holding one empty string.
        /// </summary>
        private string[] _aIncludeFilenames;
        private string[] _aIncludeFolders;
        private string[] _aIncludeExtensions;
        private string[] _aExcludeFilenames;
        private string[] _aExcludeFolders;
        private string[] _aExcludeExtensions;
        /// <summary>
        /// Collects one line per copy, folder or delete failure; Execute appends it under "Files
        /// Failed:" in the returned report.
        /// </summary>
        private StringBuilder _objFilesRejected;
        private string _processFolder;
        private string _targetFolder;
        /// <summary>
        /// Minimum age in hours a file must have before it is copied, and only when _UseHourSystem
        /// is true.
        /// </summary>
        private int _NumHoursBack;
        private bool _recurseFolder;
        private bool _OverrideFileIfExists;
        private int _numFilesCopied;
        private int _numFilesFailed;
        /// <summary>
        /// Report body: the header, each copied or deleted file, then the failures and totals that
        /// Execute appends after the walk.
        /// </summary>
        private StringBuilder _objstring;
        /// <summary>
        /// Set when the target root is missing at the start of a run; ProcessFile then copies every
        /// filtered file and skips the change and age tests.
        /// </summary>
        private bool _IsFirstRun;
        private bool _MoveFileFlag;
        private string _includeFilenames = "";          // semicolon separated list of filenames to include
        private string _includeFolders = "";            // semicolon separated list of folders to include
        private string _includeExtensions = "";         // semicolon separated list of extensions to include
        private string _excludeFilenames = "";          // semicolon separated list of filenames to exclude       
        private string _excludeFolders = "";            // semicolon separated list of folders to exclude
        private string _excludeExtensions = "";         // semicolon separated list of extensions to exclude
        private bool _UseHourSystem;
        private bool _CompareEachFile;
        /// <summary>
        /// Zero means files are really copied; any other value makes CopyMoveTheFile do nothing, so
        /// no copies, deletes or counts happen.
        /// </summary>
        private int _DemoMode = 0;

        IfLogger _logger = null;
        /// <summary>
        /// MEF sets this logger on import; every method writes through it, so it must be set before
        /// Execute runs.
        /// </summary>
        [Import]
        public IfLogger _objLog
        {
            get { return this._logger; }
            set { this._logger = value; }
        }

        /// <summary>
        /// Runs one job: resets state, loads settings, checks folders, walks the tree and returns
        /// the text report. Any error is logged, wrapped in a new Exception carrying the message
        /// and stack trace, and thrown.
        /// </summary>
        public string Execute(pcJobAction jobaction, pcPlugInValue plugininfo)
        {
            string strResults = "";
            int iresults = 0;
            // Counters, flags and builders are cleared here because a reused instance would
            // otherwise carry totals and report lines from the previous run.
            _numFilesFailed = 0;
            _OverrideFileIfExists = false;
            _MoveFileFlag = false;
            _IsFirstRun = false;

            _targetFolder = "";
            _processFolder = "";
            _NumHoursBack = 0;
            _recurseFolder = false;
            _numFilesCopied = 0;
            _objFilesRejected = new StringBuilder();
            _recurseFolder = false;
            _UseHourSystem = false;
            _CompareEachFile = false;
            _objstring = new StringBuilder();
            iresults = plugininfo.DemoMode;

            // _name starts every log entry and closes the report, tying messages to this machine,
            // job and plugin.
            _name = Environment.MachineName + " FileCopyMove v1, START, Job ID:" + jobaction.Id.ToString() + " Plugin ID:" + plugininfo.Id.ToString() + Environment.NewLine + plugininfo.PlugInText;
            _objstring.AppendLine("");
            _objstring.AppendLine("");
            _objstring.AppendLine("Files to Copy today [" + System.DateTime.Now + "]");
            _objstring.AppendLine("--------------------------------------------------");
            
            try
            {

                _objLog.WriteLine("Start: " + _name);

                // The Dictionary indexer throws when a key is absent, so every key read below must
                // be present in the XML or the run fails through the outer handler.
                Dictionary<string, string> plugin = TorlaBex.Library.XML.fXMLParser.ConvertXMLtoDictionary(plugininfo.PlugInText);
                _DemoMode = plugininfo.DemoMode;
                // bool.Parse accepts only "true" or "false" in any case, with optional surrounding
                // spaces; any other text throws a FormatException that ends the run.
                _UseHourSystem = bool.Parse(plugin["USEHOURSYSTEM"]);
                _CompareEachFile = bool.Parse(plugin["COMPAREEACHFILE"]);
                _MoveFileFlag = bool.Parse(plugin["MOVEFILEFLAG"]);
                _processFolder = plugin["PROCESSFOLDER"];
                _targetFolder = plugin["TARGETFOLDER"];
                _NumHoursBack = int.Parse(plugin["NUMHOURSBACK"]);
                _recurseFolder = bool.Parse(plugin["RECURSEFOLDER"]);
                _OverrideFileIfExists = bool.Parse(plugin["OVERRIDEFILE"]);

                // A trailing backslash is needed because ProcessFile uses the process folder's
                // length to cut the relative path. An empty folder value makes Substring throw,
                // and the outer handler reports it.
                if (_processFolder.Substring(_processFolder.Length - 1, 1) != @"\") { _processFolder = _processFolder + @"\"; }
                if (_targetFolder.Substring(_targetFolder.Length - 1, 1) != @"\") { _targetFolder = _targetFolder + @"\"; }

                // figure out the criteria we're using for includes and excludes
                _includeFilenames = plugin["INCLUDEFILENAMES"];
                _includeFolders = plugin["INCLUDEFOLDERS"];
                _includeExtensions = plugin["INCLUDEEXTENSIONS"];
                _excludeFilenames = plugin["EXCLUDEFILENAMES"];
                _excludeFolders = plugin["EXCLUDEFOLDERS"];
                _excludeExtensions = plugin["EXCLUDEEXTENSIONS"];

                // Lists are upper-cased once here, and ArrayCompare upper-cases each name, so
                // matching ignores case. Trim removes only the outer spaces, so "A; B" keeps " B"
                // with its leading space as a mask.
                _includeFilenames = _includeFilenames.Trim().ToUpper();
                _includeFolders = _includeFolders.Trim().ToUpper();
                _includeExtensions = _includeExtensions.Trim().ToUpper();
                _excludeFilenames = _excludeFilenames.Trim().ToUpper();
                _excludeFolders = _excludeFolders.Trim().ToUpper();
                _excludeExtensions = _excludeExtensions.Trim().ToUpper();
                // Every dot is removed from the extension lists: ".jpg;.png" becomes "JPG;PNG",
                // and "*.log" becomes "*LOG", an ends-with mask.
                _includeExtensions = _includeExtensions.Replace(".", "");
                _excludeExtensions = _excludeExtensions.Replace(".", "");

                // Split on an empty string gives one empty entry; ArrayCompare skips empty masks.
                this._aIncludeFilenames = _includeFilenames.Split(';');
                this._aIncludeFolders = _includeFolders.Split(';');
                this._aIncludeExtensions = _includeExtensions.Split(';');
                this._aExcludeFilenames = _excludeFilenames.Split(';');
                this._aExcludeFolders = _excludeFolders.Split(';');
                this._aExcludeExtensions = _excludeExtensions.Split(';');

                if (_processFolder.Substring(_processFolder.Length - 1, 1) != @"\") { _processFolder = _processFolder + @"\"; }
                if (_targetFolder.Substring(_targetFolder.Length - 1, 1) != @"\") { _targetFolder = _targetFolder + @"\"; }


                // Verify ROOT folder exists
                try
                {
                    //-------------------Determine if directory.exsists
                    if (Directory.Exists(_processFolder) != true)
                    {
                        strResults = this._name + Environment.NewLine + "Process Folder [" + _processFolder + "] does not exist.";
                        this._objLog.WriteError(0, strResults);
                        throw new Exception(strResults);
                    }
                }
                catch (Exception)
                {
                    // This handler also catches the exception thrown just above, so a missing
                    // process folder is logged here again, rethrown and then logged by the outer
                    // handler too.
                    strResults = this._name + Environment.NewLine + "Process Folder [" + _processFolder + "] does not exist.";
                    this._objLog.WriteError(0, strResults);
                    throw new Exception(strResults);  
                }

                // Verify TARGET FOLDER exists, if not then create it and set flag
                try
                {
                    _IsFirstRun = false;

                    // A target root that does not exist yet is treated as a first run, so the
                    // whole filtered tree is copied without the change or age tests.
                    if (Directory.Exists(_targetFolder) != true)
                    {
                        _IsFirstRun = true;
                        strResults = this._name + Environment.NewLine + "Target Folder [" + _targetFolder + "] does not exist.  It will be created and all files copied.";
                        this._objLog.WriteError(0, strResults);
                        Directory.CreateDirectory(_targetFolder);
                    }
                }
                catch (Exception ex)
                {
                    strResults = this._name + Environment.NewLine + "Target Folder [" + _targetFolder + "] does not exist and it could not be created. " + ex.Message;
                    this._objLog.WriteError(0, strResults);
                    // Even when the root cannot be created the run continues as a first run; each
                    // CopyMoveTheFile call then tries to create its own folder and records any
                    // failure.
                    _IsFirstRun = true;
                }



                try
                {

                    this._objLog.WriteLine("Looking for files to copy...");
                    // First Enumerate Directorys to get the list of files.
                    DirectoryInfo di = new DirectoryInfo(_processFolder);

                    // The walk fills _objstring, _objFilesRejected and both counters as it goes;
                    // the report below is built from them.
                    WalkDirectoryTree(di);

                }
                catch (Exception ex)
                {
                    // Any exception that escapes the walk ends the run here, so no report is
                    // returned, only the thrown message.
                    strResults = this._name + Environment.NewLine + " Unhandled Error trying to determine which files to delete."
                                    + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
                    this._objLog.WriteError(0, strResults);
                    throw new Exception(strResults);
                }



                _objstring.AppendLine("");
                // _objFilesRejected lines are added after the copied-file list. Its count can
                // exceed "Files Failed", because folder and delete failures add lines without
                // raising _numFilesFailed.
                _objstring.AppendLine("Files Failed:" + _objFilesRejected.ToString());
                _objstring.AppendLine("--------------------------------------------------");

                _objstring.AppendLine("");
                _objstring.AppendLine("");
                _objstring.AppendLine("Totals");
                _objstring.AppendLine("--------------------------------------------------");
                _objstring.AppendLine("Files Copied:" + _numFilesCopied.ToString());
                _objstring.AppendLine("Files Failed:" + _numFilesFailed.ToString());

                _objstring.AppendLine("");
                _objstring.AppendLine("");
                _objstring.AppendLine("--------------------------------------------------");
                _objstring.AppendLine(this._name);


                strResults = _objstring.ToString();


            }
            catch (Exception ex)
            {

                // Reached both by errors raised directly in this method and by the wrapped
                // exceptions thrown by the inner handlers, so those messages gain a second _name
                // prefix.
                strResults = this._name + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
                this._objLog.WriteError(0, strResults);
                throw new Exception(strResults);

            }



            return strResults;
        }


        /// <summary>
        /// Builds the target path for one file and copies it when the filters pass and either it is
        /// a first run or both the change and age tests pass.
        /// </summary>
        private void ProcessFile(System.IO.FileInfo sourcefile)
        {
            if (FileIsIncluded(sourcefile) == true && FileIsNotExcluded(sourcefile) == true)
            {

                TimeSpan diff = System.DateTime.Now - sourcefile.LastWriteTime;
                // Despite its name, DaysOld holds hours since the last write: a file written 30
                // hours ago gives 30.0, and that value is compared with _NumHoursBack and printed
                // in the copy line.
                double DaysOld = diff.TotalHours;

                string targetframepath = "";
                // The process folder's length, trailing backslash included, is cut from the file's
                // folder. With process "C:\Src\" (7 chars), a file in "C:\Src" (6 chars) maps to
                // the target root, and one in "C:\Src\A\B" maps to target + "A\B\".
                Int32 iLen = this._processFolder.Length;
                if (sourcefile.DirectoryName.Length <= iLen)
                {
                    targetframepath = this._targetFolder;
                }
                else
                {
                    targetframepath = this._targetFolder + sourcefile.DirectoryName.Substring(iLen);
                }

                // add a backslash if we need one
                if (targetframepath.Substring(targetframepath.Length - 1, 1) != @"\") { targetframepath = targetframepath + @"\"; }
                string framenewfilename = targetframepath + sourcefile.Name;



                // When comparing, a target file counts as different if it is missing, has an older
                // write time, or is smaller; a newer or larger copy in the target is left alone.
                bool FileIsDifferentFlag = false;
                if (_CompareEachFile == true)
                {
                    if (System.IO.File.Exists(framenewfilename))
                    {
                        System.IO.FileInfo twfilenewname = new System.IO.FileInfo(framenewfilename);
                        if (twfilenewname.LastWriteTime < sourcefile.LastWriteTime || twfilenewname.Length < sourcefile.Length)
                        {
                            // file is newer so lets update it.
                                FileIsDifferentFlag = true;
                        }
                        else
                            FileIsDifferentFlag = false;
                    }
                    else
                    {
                        FileIsDifferentFlag = true; // destination file doesn't exist.
                    }
                }


                // With _NumHoursBack 24 and the hour system on, a file 30 hours old passes (30 >=
                // 24) but one 2 hours old does not; with comparing off, the change test always
                // passes.
                if (_IsFirstRun  == true || ((_CompareEachFile == false || FileIsDifferentFlag != false) && (_UseHourSystem == false || DaysOld >= _NumHoursBack))  )
                {
                    CopyMoveTheFile(sourcefile, targetframepath, framenewfilename, DaysOld);
                }
            }
        }


        /// <summary>
        /// Creates the file's target folder, copies the file and, when the move flag is set,
        /// deletes the source after a successful copy. Results are recorded in the report fields
        /// instead of being thrown.
        /// </summary>
        private void CopyMoveTheFile(System.IO.FileInfo sourcefile, string thisfiletargetpath, 
                                    string newfilename, double DaysOld)
        {
            // Demo mode leaves this method without touching any file or counter, so a demo report
            // shows no copied or failed files.
            if (_DemoMode == 0)
            {
                string strResults;
                try
                {
                    // be sure the folder exists
                    if (Directory.Exists(thisfiletargetpath) != true) { Directory.CreateDirectory(thisfiletargetpath); }

                }
                catch (Exception eParseError)
                {
                    // A folder that cannot be created is recorded but the copy is still tried;
                    // that copy then normally fails and is counted below.
                    strResults = String.Format("Could not create folder while copying file [{0}] to [{1}].  {2}",
                                 sourcefile.FullName, newfilename, eParseError.Message);
                    this._objFilesRejected.AppendLine(strResults);
                }

                try
                {
                    // With _OverrideFileIfExists false, File.Copy throws when the target exists,
                    // so an unchanged run without overwrite reports such files as failed.
                    File.Copy(sourcefile.FullName, newfilename, _OverrideFileIfExists);
                    this._numFilesCopied = this._numFilesCopied + 1;
                    strResults = String.Format("Copied file [{0}], [{1:0.00}] days old and last updated [{2}] to [{3}]",
                                sourcefile.FullName,
                                DaysOld,
                                sourcefile.LastWriteTime.ToString(),
                                newfilename);
                    _objstring.AppendLine(strResults);
                }
                catch (Exception ex)
                {
                    // Only copy failures raise _numFilesFailed.
                    this._numFilesFailed = this._numFilesFailed + 1;
                    strResults = String.Format("Could not copy file [{0}] to [{1}].  {2}",
                                 sourcefile.FullName, newfilename, ex.Message);
                    this._objFilesRejected.AppendLine(strResults);
                    // A file that was not copied is not moved: its source stays.
                    return;
                }

                //move file
                if (_MoveFileFlag == true)
                {
                    // Deletes the source only after the copy above succeeded. A delete failure is
                    // recorded but not counted, and the copy stays in place.
                    string newsourcefilename = sourcefile.FullName;

                    try
                    {
                        File.Delete(sourcefile.FullName);
                        strResults = String.Format("Deleted source file [{0}]",
                                    newsourcefilename);
                        _objstring.AppendLine(strResults);
                    }
                    catch (Exception ex)
                    {
                        strResults = String.Format("Could not delete file [{0}].  Error: {1}",
                                    newsourcefilename, ex.Message);
                        this._objFilesRejected.AppendLine(strResults);
                    }

                }
            }
        }

        /// <summary>
        /// Processes the files of one folder, then recurses into subfolders when _recurseFolder is
        /// set; results go to the report fields.
        /// </summary>
        private void WalkDirectoryTree(System.IO.DirectoryInfo root)
        {       
            System.IO.FileInfo[] files = null;
            System.IO.DirectoryInfo[] subDirs = null;
            string strResults;
            // First, process all the files directly under this folder 
            try
            {
                // Access denied and missing-folder errors are logged here and leave files null;
                // any other exception leaves this method and ends the whole walk.
                files = root.GetFiles("*.*");
            }
            // This is thrown if even one of the files requires permissions greater 
            // than the application provides.
            catch (UnauthorizedAccessException e)
            {
                strResults = this._name + Environment.NewLine + " Error:Unauthorized Access.  " + root.ToString()
                            + e.Message + Environment.NewLine + " StackTrace:" + e.StackTrace;

                this._objLog.WriteError(0, strResults);
            }

            catch (System.IO.DirectoryNotFoundException e)
            {
                strResults = this._name + Environment.NewLine + " Error:Directory Not Found.  " + root.ToString()
                            + e.Message + Environment.NewLine + " StackTrace:" + e.StackTrace;
                this._objLog.WriteError(0, strResults);
            }

            // When file listing failed, this folder's subfolders are not visited either.
            // GetDirectories runs even without recursion, and an exception from it is not caught
            // in this method.
            if (files != null)
            {
                foreach (System.IO.FileInfo fi in files)
                {
                    try
                    {
                        // An error on one file is logged and the loop moves on, so one bad file
                        // does not stop the rest of the folder.
                        ProcessFile(fi);
                    }
                    catch (Exception exUnhandled)
                    {
                        strResults = this._name + Environment.NewLine + " Unhandled Error Professing File  [" + fi.FullName + "] "
                            + Environment.NewLine + exUnhandled.Message + Environment.NewLine + " StackTrace:" + exUnhandled.StackTrace;
                        this._objLog.WriteError(0, strResults);
                    }
                }

                // Now find all the subdirectories under this directory.
                subDirs = root.GetDirectories();

                // Recursive call for each subdirectory.
                if (_recurseFolder == true)
                    foreach (System.IO.DirectoryInfo dirInfo in subDirs)
                        WalkDirectoryTree(dirInfo);
            }

        }

        /// <summary>
        /// Indicates whether a directory is empty.
        /// </summary>
        public bool IsDirectoryEmpty(string path)
        {
            // Any file or subfolder makes the path non-empty; a missing path makes
            // EnumerateFileSystemEntries throw.
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// Keeps the first occurrence of each string in input order, case-sensitive:
        /// ["A","B","A","a"] gives ["A","B","a"]. A null entry makes ContainsKey throw.
        /// </summary>
        private List<string> removeDuplicates(List<string> inputList)
        {
            Dictionary<string, int> uniqueStore = new Dictionary<string, int>();
            List<string> finalList = new List<string>();

            foreach (string currValue in inputList)
            {
                if (!uniqueStore.ContainsKey(currValue))
                {
                    uniqueStore.Add(currValue, 0);
                    finalList.Add(currValue);
                }
            }
            return finalList;
        }

        /// <summary>
        /// All three tests, name, folder and extension, must pass for a file to be included. An
        /// empty list or a lone "*" passes that test for every file.
        /// </summary>
        private bool FileIsIncluded(System.IO.FileInfo file)
        {
            bool bfilter = false;
            bool bfolder = false;
            bool bextension = false;

            try
            {

                if (this._includeFilenames == "" || this._includeFilenames == "*")
                {
                    bfilter = true;
                }
                else
                {
                    // When a name list is set, a file without an extension never passes the name
                    // test.
                    if (file.Extension == "")
                    {
                        bfilter = false;
                    }
                    else
                    {
                        // Replace removes every occurrence of the extension text, so "A.TXT.TXT"
                        // is compared as "A".
                        string currFilename = file.Name.Replace(file.Extension, "");
                        currFilename = currFilename.ToUpper();

                        bfilter = this.ArrayCompare(currFilename, this._aIncludeFilenames);
                    }
                }
                // Folder masks are matched against the full upper-cased folder path, so an entry
                // like "LOGS" matches only a folder whose whole path is "LOGS"; "*\LOGS" matches
                // any path ending in "\LOGS".
                if (this._includeFolders == "" || this._includeFolders == "*")
                {
                    bfolder = true;
                }
                else
                {
                    //filter by specified folder
                    bfolder = this.ArrayCompare(file.DirectoryName.ToUpper(), this._aIncludeFolders);

                }

                if (this._includeExtensions == "" || this._includeExtensions == "*")
                {
                    bextension = true;
                }
                else
                {
                    if (file.Extension == "")
                    {
                        bextension = false;
                    }
                    else
                    {
                        string currExtension = file.Extension.ToUpper();

                        // FileInfo.Extension keeps its leading dot, so it is stripped here to
                        // match the dotless masks made in Execute.
                        if (currExtension != "" && currExtension.Substring(0, 1) == ".")
                        {
                            currExtension = currExtension.Substring(1);
                        }

                        bextension = ArrayCompare(currExtension, this._aIncludeExtensions);
                    }
                }
            }
            catch (Exception ex)
            {
                // Flags not yet set stay false, so any exception here makes the file count as not
                // included.
                string strResults = this._name + Environment.NewLine + " piFileDelete.FileIsIncluded " + file.FullName + " " + ex.Message
                                        + Environment.NewLine + ex.StackTrace;
                this._objLog.WriteError(0, strResults);
            }

            if (bfilter == true && bfolder != false && bextension != false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Returns false as soon as any of the name, folder or extension tests matches an exclude
        /// mask; an empty list or a lone "*" excludes nothing for that test.
        /// </summary>
        private bool FileIsNotExcluded(System.IO.FileInfo file)
        {
            bool bfilter = false;
            bool bfolder = false;
            bool bextension = false;

            try
            {
                if (this._excludeFilenames == "" || this._excludeFilenames == "*")
                {
                    bfilter = false;
                }
                else
                {
                    if (file.Extension == "")
                    {
                        bfilter = false;
                    }
                    else
                    {
                        string currFilename = file.Name.Replace(file.Extension, "");
                        currFilename = currFilename.ToUpper();

                        bfilter = this.ArrayCompare(currFilename, this._aExcludeFilenames);
                    }
                }
                if (this._excludeFolders == "" || this._excludeFolders == "*")
                {
                    bfolder = false;
                }
                else
                {
                    //filter by specified folder
                    bfolder = this.ArrayCompare(file.DirectoryName.ToUpper(), this._aExcludeFolders);
                }

                if (this._excludeExtensions == "" || this._excludeExtensions == "*")
                {
                    bextension = false;
                }
                else
                {
                    if (file.Extension == "")
                    {
                        bextension = false;
                    }
                    else
                    {
                        // Extension is non-empty here, so it starts with a dot, and Substring(1)
                        // drops it.
                        string currExtension = file.Extension.Substring(1);
                        currExtension = currExtension.ToUpper();
                        bextension = ArrayCompare(currExtension, this._aExcludeExtensions);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the include check, an exception here leaves the later flags false, so the
                // file is kept unless an earlier test already matched.
                string strResults = this._name + Environment.NewLine + " piFileDelete.FileIsNotExcluded " + file.FullName + " " + ex.Message
                                        + Environment.NewLine + ex.StackTrace;
                this._objLog.WriteError(0, strResults);
            }

            if (bfilter == true || bfolder == true || bextension == true)
            {
                return false;
            }
            else
            {
                return true;
            }

        }


        /// <summary>
        /// Returns true when the upper-cased value matches any non-empty mask in the array, using
        /// the match kind that determinemask picks from the mask's leading and trailing stars.
        /// </summary>
        private bool ArrayCompare(string strInFileInfo, string[] thearray)
        {
            TypeFileMask fileMask;
            string strMask;
            int lenTarget = 0;
            int lenSource = strInFileInfo.Length;

            strInFileInfo = strInFileInfo.ToUpper();

            // An empty value, such as a name that was only its extension, matches no mask.
            if (strInFileInfo == "")
            {
                return false;
            }

            foreach (string strFilenameMask in thearray)  // strFilenameMask
            {
                if (strFilenameMask == "")
                {
                    continue;
                }

                // The kind depends only on the first and last characters: "LOG*" is begins-with,
                // "*OLD" ends-with, "*TMP*" contains, and "A*B" exact.
                fileMask = this.determinemask(strFilenameMask);
                // Every '*' is removed for the begins, ends and contains matches; in an exact
                // match a '*' in the middle, as in "A*B", stands for any text there.
                strMask = strFilenameMask.Replace("*", "");
                lenTarget = strMask.Length;


                switch (fileMask)
                {
                    case TypeFileMask.none:
                        // The exact mask is escaped for Regex and must match the whole value:
                        // "A*B" becomes "^A.*B$", so "AXB" matches and "AXBC" does not.
                        if (Regex.IsMatch(strInFileInfo, "^" + Regex.Escape(strFilenameMask).Replace(@"\*", ".*") + "$"))
                        {
                            return true;
                        }
                        break;

                    case TypeFileMask.beginswith:
                        // "LOG*" gives strMask "LOG"; "LOGFILE" matches because its first three
                        // characters are "LOG". A value shorter than the mask is skipped.
                        if (lenTarget <= lenSource)
                        {
                            if (strInFileInfo.Substring(0, lenTarget) == strMask)
                            {
                                return true;
                            }
                        }

                        break;

                    case TypeFileMask.endswith:
                        if (lenTarget <= lenSource)
                        {
                            // "*OLD" gives strMask "OLD"; "FILEOLD" matches because its last three
                            // characters are "OLD".
                            if (strInFileInfo.Substring((lenSource - lenTarget), lenTarget) == strMask)
                            {
                                return true;
                            }
                        }
                        break;

                    case TypeFileMask.contains:
                        // A mask that is just "*" becomes contains with an empty strMask, and
                        // IndexOf("") is 0, so an entry "*" among others matches every value.
                        if (strInFileInfo.IndexOf(strMask) >= 0)
                        {
                            return true;
                        }
                        break;

                    default:
                        // Any other enum value stops the search at once and returns false, even if
                        // later masks could match.
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The body is empty, so disposing the plugin releases nothing and leaves its fields as
        /// they are.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Maps a mask's star placement to a match kind. The input must be non-empty, or Substring
        /// throws; ArrayCompare skips empty masks before calling it.
        /// </summary>
        private TypeFileMask determinemask(string strInput)
        {
            bool begins = false;
            bool ends = false;
            int strlen = strInput.Length;
            if (strInput.Substring(0, 1) == "*")
            {
                begins = true;
            }
            if (strInput.Substring(strlen - 1, 1) == "*")
            {
                ends = true;
            }
            if (!begins && !ends)
            {
                return TypeFileMask.none;
            }

            // A one-character "*" sets both flags, so it is treated as contains.
            if (begins && ends)
            {
                return TypeFileMask.contains;
            }

            if (begins && !ends)
            {
                return TypeFileMask.endswith;
            }

            if (!begins && ends)
            {
                return TypeFileMask.beginswith;
            }

            return TypeFileMask.none;
        }

    }
}
