/*
 * Deletes files under a configured folder that are older than a set number of days and pass
 * filename, folder and extension filters. It can then remove folders that this run emptied, and it
 * returns a text report of what was picked. Execute reads the settings from the plugin's XML and
 * walks the tree through WalkDirectoryTree. Each file goes through ProcessFile, which asks
 * FileIsIncluded and FileIsNotExcluded; both rest on isArrayCompare and determinemask for star
 * patterns. Settings, counters, the folder queue and the report builder are instance fields set up
 * by each Execute, so calls on one instance must not overlap. In demo mode the report and counts
 * are built but nothing is deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using TorlaBex.Library.MEF;
using TorlaBex.Library.Interfaces;
using TorlaBex.Library.ModelsDB;
using TorlaBex.Library.XML;
using TorlaBex.Library.Enums;

namespace TorlaBex.impFileDelete
{
    /// <summary>
    /// MEF composes this class as an IExecute, and objLog is filled through its Import; an instance
    /// made with new instead of by the container has a null objLog, and Execute fails at its first
    /// log call.
    /// </summary>
    [Export(typeof(IExecute))]
    [ExportMetadata("Version", 1)]

    //
    // This must be the name of the classs that was created as 
    // a template to use this plugin (class piExample : IExecute)
    // so that the system knows which plugin to use
    //
    [ExportMetadata("PlugInType", "DeleteOldFiles")]
    public class piFileDelete : IExecute
    {
        //
        // Global Variables
        //
        private string _name = null;

        /// <summary>
        /// Each filter is kept twice: the trimmed, uppercased text, which the filter methods
        /// compare with "" and "*" to decide whether the filter applies at all, and the same text
        /// split on ';' into the patterns handed to isArrayCompare.
        /// </summary>
        private string IncludeFilenames = "";
        private string[] aIncludeFilenames;
        private string IncludeFolders = "";
        private string[] aIncludeFolders;
        private string IncludeExtensions = "";
        private string[] aIncludeExtensions;
        private string ExcludeFilenames = "";
        private string[] aExcludeFilenames;
        private string ExcludeFolders = "";
        private string[] aExcludeFolders;
        private string ExcludeExtensions = "";
        private string[] aExcludeExtensions;

        /// <summary>
        /// Job settings from the XML. NumDaysDeleteBack is compared with a file's fractional age in
        /// days, and RecurseFolder decides whether the walk goes below ProcessFolder.
        /// </summary>
        private bool DeleteEmptyFolders = false;
        private string ProcessFolder = "";
        private int NumDaysDeleteBack = 0;
        private bool RecurseFolder = false;

        /// <summary>
        /// Folders that held a file picked for deletion, in the order the walk reached them and
        /// possibly repeated; Execute removes repeats and reverses the list before testing for
        /// emptiness.
        /// </summary>
        List<string> objFoldersToDelete = null;

        /// <summary>
        /// Totals for the report; they count what was picked, so they also grow in demo mode when
        /// nothing is removed.
        /// </summary>
        private int NumFilesDeleted = 0;
        private int NumFoldersdeleted = 0;

        private StringBuilder objstring;
        /// <summary>
        /// Copy of the demo flag for ProcessFile, which cannot see Execute's local; any value other
        /// than 0 suppresses deletes.
        /// </summary>
        private int _DemoMode = 0;

        //
        // This loads our plugin logging object
        //
        [Import]
        public IfLogger objLog { get; set; }

        /// <summary>
        /// Parameterless so the container can create it; all working state is set up inside
        /// Execute.
        /// </summary>
        public piFileDelete() { }

        //
        // Main function called to perform
        // the particular action that this
        // plugin was created.
        //
        public string Execute(pcJobAction jobaction, pcPlugInValue plugininfo)
        {
            // Counters, the folder queue and the report are reset here so that a second call on
            // the same instance starts from zero instead of adding to the earlier run.
            String strOutput = "";
            //
            // Init fields
            //
            DeleteEmptyFolders = false;
            ProcessFolder = "";
            NumDaysDeleteBack = 0;
            RecurseFolder = false;
            NumFilesDeleted = 0;
            NumFoldersdeleted = 0;

            RecurseFolder = false;
            objFoldersToDelete = new List<string>();
            int DemoMode = 0;
            objstring = new StringBuilder();

            DemoMode = plugininfo.DemoMode;
            _DemoMode = DemoMode;

            //
            // Name of the plugin.  This will be in the log
            // for stepping through to determine what did
            // and did not happen.
            //
            _name = Environment.MachineName + " DeleteOldFiles v1, START, Job ID:" + jobaction.Id.ToString() + " Plugin ID:" + plugininfo.Id.ToString() +
                        Environment.NewLine + plugininfo.PlugInText;


            //
            // Build Header
            //
            objstring.AppendLine("");
            objstring.AppendLine("");
            objstring.AppendLine("Files to Delete today [" + System.DateTime.Now + "]");
            objstring.AppendLine("--------------------------------------------------");

            try
            {
                //
                // Log Start of Execution
                // #1
                objLog.WriteLine("Start: " + _name);

                //
                // Parse the table that has our plugin information
                //
                Dictionary<string, string> thevalues = new Dictionary<string, string>();
                // Every key read below must be present: a missing key throws KeyNotFoundException,
                // and bad true/false or number text makes Parse throw. The outer catch logs and
                // rethrows either one, so the job fails before any file is touched.
                thevalues = fXMLParser.ConvertXMLtoDictionary(plugininfo.PlugInText);

                //
                // Parse Job Parameters
                DeleteEmptyFolders = Boolean.Parse((thevalues)["DELETEEMPTYFOLDERS"]);
                ProcessFolder = (thevalues)["PROCESSFOLDER"];
                NumDaysDeleteBack = Int32.Parse((thevalues)["NUMDAYSDELETEBACK"]);
                RecurseFolder = Boolean.Parse((thevalues)["RECURSEFOLDER"]);

                // Makes sure the folder ends in a backslash. An empty PROCESSFOLDER makes
                // Substring throw, and that also ends in the outer catch.
                if (ProcessFolder.Substring(ProcessFolder.Length - 1, 1) != @"\")
                {
                    ProcessFolder = ProcessFolder + @"\";
                }

                IncludeFilenames = (thevalues)["INCLUDEFILENAMES"];
                IncludeFolders = (thevalues)["INCLUDEFOLDERS"];
                IncludeExtensions = (thevalues)["INCLUDEEXTENSIONS"];
                ExcludeFilenames = (thevalues)["EXCLUDEFILENAMES"];
                ExcludeFolders = (thevalues)["EXCLUDEFOLDERS"];
                ExcludeExtensions = (thevalues)["EXCLUDEEXTENSIONS"];

                // Patterns are uppercased here, and the filter methods uppercase the names they
                // test, so all matching ignores case.
                IncludeFilenames = IncludeFilenames.Trim().ToUpper();   // remove any extra spaces from the Filename
                IncludeFolders = IncludeFolders.Trim().ToUpper();
                IncludeExtensions = IncludeExtensions.Trim().ToUpper();
                ExcludeFilenames = ExcludeFilenames.Trim().ToUpper();
                ExcludeFolders = ExcludeFolders.Trim().ToUpper();
                ExcludeExtensions = ExcludeExtensions.Trim().ToUpper();

                //
                // Just incase they added the . to the extension
                //
                IncludeExtensions = IncludeExtensions.Replace(".", "");
                ExcludeExtensions = ExcludeExtensions.Replace(".", "");

                //
                // Determine the "type" of parameter it is.
                // exact, ends with *, start with *, or * between.
                //
                aIncludeFilenames = IncludeFilenames.Split(';');
                aIncludeFolders = IncludeFolders.Split(';');
                aIncludeExtensions = IncludeExtensions.Split(';');
                aExcludeFilenames = ExcludeFilenames.Split(';');
                aExcludeFolders = ExcludeFolders.Split(';');
                aExcludeExtensions = ExcludeExtensions.Split(';');

                objFoldersToDelete = new List<string>();

                //
                // Does the Process Folder exist?
                //
                try
                {
                    if (!Directory.Exists(ProcessFolder))
                    {
                        String strError = _name + Environment.NewLine + "Process Folder [" + ProcessFolder + "] does not exist.";
                        objLog.WriteError(0, strError);
                        throw new Exception(strError);
                    }
                }
                catch (Exception)
                {
                    String strError = _name + Environment.NewLine + "Process Folder [" + ProcessFolder + "] does not exist.";
                    objLog.WriteError(0, strError);
                    throw new Exception(strError);
                }

                //
                // Scan the Folder(s) for matching files
                //
                try
                {
                    objLog.WriteLine("Looking for files to delete...");
                    DirectoryInfo dir = new DirectoryInfo(ProcessFolder);
                    // WalkDirectoryTree logs and skips a file whose processing fails. Only errors
                    // outside a single file, such as listing subfolders, reach this catch, and
                    // they stop the whole job.
                    WalkDirectoryTree(dir);
                }
                catch (Exception ex)
                {
                    String strError = _name + Environment.NewLine + " Unhandled Error trying to determine which files to delete." +
                        Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
                    objLog.WriteError(0, strError);
                    throw new Exception(strError);
                }

                //
                // Delete empty Folders
                //
                if (DeleteEmptyFolders == true)
                {
                    objstring.AppendLine("");
                    objstring.AppendLine("");
                    objstring.AppendLine("Empty folders to Delete");
                    objstring.AppendLine("--------------------------------------------------");
                    objLog.WriteLine("Identifying empty folders that can be deleted.");

                    // Example: the walk queues C:\P\A for A\y.log and then C:\P\A\B for A\B\x.log.
                    // Reversed, B is checked first; once B is removed, A can be empty by the time
                    // it is checked.
                    if (objFoldersToDelete.Count > 0)
                    {
                        List<string> objFolders = removeDuplicates(objFoldersToDelete);
                        objFolders.Reverse();
                        foreach (string FolderToCheck in objFolders)
                        {
                            // Any file or subfolder left makes the folder count as not empty. In
                            // demo mode the picked files still exist, so a queued folder that held
                            // them is not counted.
                            if (IsDirectoryEmpty(FolderToCheck) == true)
                            {

                                NumFoldersdeleted = NumFoldersdeleted + 1;
                                objstring.AppendLine("Deleting Empty Folder [" + FolderToCheck + "]");
                                if (DemoMode == 0)
                                {
                                    // Directory.Delete without recursion fails on a folder that is
                                    // not empty. A failure here goes to the outer catch, which
                                    // skips the remaining folders and the totals.
                                    Directory.Delete(FolderToCheck);
                                }
                            }
                        }
                    }
                }

                objstring.AppendLine("");
                objstring.AppendLine("");
                objstring.AppendLine("Totals");
                objstring.AppendLine("--------------------------------------------------");
                objstring.AppendLine("Files Deleted:" + NumFilesDeleted.ToString());
                objstring.AppendLine("Folders Deleted:" + NumFoldersdeleted.ToString());


                objstring.AppendLine("");
                objstring.AppendLine("");
                objstring.AppendLine("--------------------------------------------------");
                objstring.AppendLine(_name);

                // The report is the method's result. On any failure the method throws, with _name
                // and the error text in the message, instead of returning.
                strOutput = objstring.ToString();



            }
            catch (Exception ex)
            {
                String strError = _name + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
                objLog.WriteError(0, strError);
                throw new Exception(strError);
            }
            return strOutput;
        }

        /// <summary>
        /// Lists files first, then, only if RecurseFolder is set, visits each subfolder depth
        /// first. Because of this order, a parent folder is queued ahead of its children.
        /// </summary>
        void WalkDirectoryTree(System.IO.DirectoryInfo root)
        {
            System.IO.FileInfo[] files = null;
            System.IO.DirectoryInfo[] subDirs = null;

            string strError;

            try
            {
                // If listing fails with either caught error, files stays null. The null check
                // below then skips both this folder's files and its subfolders, while other
                // exception types pass up to the caller.
                files = root.GetFiles("*.*");
            }
            catch (UnauthorizedAccessException e)
            {
                strError = _name + Environment.NewLine + " Error:Unauthorized Access.  " + root.ToString() + e.Message +
                    Environment.NewLine + " StackTrace:" + e.StackTrace;
                objLog.WriteError(0, strError);
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                strError = _name + Environment.NewLine + " Error:Directory Not Found.  " + root.ToString() + e.Message +
                    Environment.NewLine + " StackTrace:" + e.StackTrace;
                objLog.WriteError(0, strError);
            }


            if (files != null)
            {
                foreach (System.IO.FileInfo fi in files)
                {
                    try
                    {
                        // Errors for one file are logged here, and the loop goes on with the next
                        // file.
                        ProcessFile(fi);
                    }
                    catch (Exception ex)
                    {
                        strError = _name + Environment.NewLine + " Unhandled Error Professing File  [" + fi.FullName + "] " + Environment.NewLine + ex.Message +
                    Environment.NewLine + " StackTrace:" + ex.StackTrace;
                        objLog.WriteError(0, strError);
                    }

                }

                // Now find all the subdirectories under this directory.
                subDirs = root.GetDirectories();
                // GetDirectories above runs even when RecurseFolder is false. An error there is
                // not caught in this method, so it passes up through every level of recursion and
                // ends the whole walk.
                if (RecurseFolder == true)
                {
                    foreach (System.IO.DirectoryInfo dirInfo in subDirs)
                    {

                        // Resursive call for each subdirectory.
                        WalkDirectoryTree(dirInfo);
                    }

                }
            }
        }

        public bool IsDirectoryEmpty(string path)
        {
            // Enumeration stops at the first entry found, so a large folder is not listed in full.
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// A file is picked when it passes every include filter, hits no exclude filter and is at
        /// least NumDaysDeleteBack days past its last write.
        /// </summary>
        private void ProcessFile(System.IO.FileInfo file)
        {
            if (FileIsIncluded(file) == true)
            {
                if (FileIsNotExcluded(file) == true)
                {

                    //
                    // determine if file has been written to in the last x number of days.
                    //
                    var span = System.DateTime.Now - file.LastWriteTime;
                    var totaldays = span.TotalDays;

                    // Example: with 30, a file last written 30.5 days ago gives 30.5 and is
                    // picked, while one written 29.9 days ago is kept. With 0, every matching file
                    // is picked except one whose write time lies in the future, since its age is
                    // negative.
                    if (totaldays >= NumDaysDeleteBack)
                    {
                        // Separators are trimmed from both paths so that a trailing slash on
                        // either side does not matter; the comparison is plain case-sensitive
                        // text.
                        if (DeleteEmptyFolders == true && file.Directory.FullName.TrimEnd('\\', '/') != new DirectoryInfo(ProcessFolder).FullName.TrimEnd('\\', '/'))
                        {
                            // Only folders that held a file picked for deletion are ever checked
                            // for emptiness. A folder that was already empty before the run is
                            // never queued, nor is the process folder itself.
                            objFoldersToDelete.Add(file.DirectoryName);
                        }

                        NumFilesDeleted = NumFilesDeleted + 1;

                        // The age is shown with two decimals, for example "[30.50] days old".
                        String strDisplay = String.Format("Deleting File [{0}], [{1:0.00}] days old and last updated [{2}]", file.FullName, totaldays, file.LastWriteTime.ToString());
                        objstring.AppendLine(strDisplay);
                        if (_DemoMode == 0)
                        {
                            File.Delete(file.FullName);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Keeps the first occurrence of each path in its original order, so the reverse step in
        /// Execute still puts deeper folders first. Paths that differ only in case count as
        /// different.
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
        /// Returns true only when the filename, folder and extension filters all pass. A blank
        /// filter, or one that is a lone "*", passes every file.
        /// </summary>
        private bool FileIsIncluded(FileInfo file)
        {
            bool bIncludeFiles = false;
            bool bIncludeFolders = false;
            bool bIncludeExtensions = false;

            string tempstr;
            string tempext;

            try
            {

                //
                // Determine if the file/folder path will be included
                //
                if ((IncludeFilenames == "") || (IncludeFilenames == "*"))   // if blank OR *
                {
                    bIncludeFiles = true;
                }
                else
                {

                    // Once a filename filter is set, a file without an extension never passes it.
                    if (file.Extension == "")
                    {
                        bIncludeFiles = false;
                    }
                    else
                    {
                        // The extension text is cut out of the name, so "Report.TXT" is compared
                        // as "REPORT".
                        tempstr = file.Name.Replace(file.Extension, "");    // remvoe extensions
                        tempstr = tempstr.ToUpper();
                        bIncludeFiles = isArrayCompare(tempstr, aIncludeFilenames);
                    }
                }

                if ((IncludeFolders == "") || (IncludeFolders == "*"))
                {
                    bIncludeFolders = true;
                }
                else
                {
                    // Patterns are tested against the file's full directory path, so "*\LOGS"
                    // matches C:\DATA\LOGS but not a folder below it.
                    bIncludeFolders = isArrayCompare(file.DirectoryName.ToUpper(), aIncludeFolders);
                }

                if ((IncludeExtensions == "") || (IncludeExtensions == "*"))
                {
                    bIncludeExtensions = true;
                }
                else
                {
                    if (file.Extension == "")
                    {
                        bIncludeExtensions = false;
                    }
                    else
                    {
                        tempext = file.Extension.ToUpper();
                        // Drops the leading dot so that "LOG" can be compared with the dotless
                        // patterns.
                        if ((tempext != "") && (tempext.Substring(0, 1) == "."))
                        {
                            tempext = tempext.Substring(1);
                        }
                        bIncludeExtensions = isArrayCompare(tempext, aIncludeExtensions);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an error the flags keep the values set before it; any flag still false makes
                // the file count as not included.
                string strErr = _name + Environment.NewLine + " piFileDelete.FileIsIncluded " + file.FullName + " " + ex.Message + Environment.NewLine + ex.StackTrace;
                objLog.WriteError(0, strErr);
            }

            // All three flags must be true for the file to count as included.
            if ((bIncludeFiles == true) && (bIncludeFolders != false) && (bIncludeExtensions == true))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Returns false when any exclude filter matches. A blank filter, or one that is a lone
        /// "*", excludes nothing here, the reverse of what "*" means among the include filters.
        /// </summary>
        private bool FileIsNotExcluded(FileInfo file)
        {
            bool bExcludeFiles = false;
            bool bExcludeFolders = false;
            bool bExcludeExtensions = false;

            string tempstr;
            string tempext;

            try
            {

                //
                // Determine if the file/folder path will be excluded
                //
                if ((ExcludeFilenames == "") || (ExcludeFilenames == "*"))   // if blank OR *
                {
                    bExcludeFiles = false;
                }
                else
                {
                    //
                    // remove extension from file name.
                    //
                    if (file.Extension == "")
                    {
                        bExcludeFiles = false;
                    }
                    else
                    {
                        tempstr = file.Name.Replace(file.Extension, "");    // remvoe extensions
                        tempstr = tempstr.ToUpper();
                        bExcludeFiles = isArrayCompare(tempstr, aExcludeFilenames);
                    }
                }

                if ((ExcludeFolders == "") || (ExcludeFolders == "*"))
                {
                    bExcludeFolders = false;
                }
                else
                {
                    bExcludeFolders = isArrayCompare(file.DirectoryName.ToUpper(), aExcludeFolders);
                }

                if ((ExcludeExtensions == "") || (ExcludeExtensions == "*"))
                {
                    bExcludeExtensions = false;
                }
                else
                {
                    if (file.Extension == "")
                    {
                        bExcludeExtensions = false;
                    }
                    else
                    {
                        // A non-empty FileInfo.Extension starts with the dot, so Substring(1)
                        // leaves, for example, "log" from ".log".
                        tempext = file.Extension.Substring(1);  // remvoe the .
                        tempext = tempext.ToUpper();
                        bExcludeExtensions = isArrayCompare(tempext, aExcludeExtensions);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an error the flags keep the values set before it; any still false do not
                // exclude the file.
                string strErr = _name + Environment.NewLine + " piFileDelete.FileIsNotExcluded " + file.FullName + " " + ex.Message + Environment.NewLine + ex.StackTrace;
                objLog.WriteError(0, strErr);
            }

            if ((bExcludeFiles == true) || (bExcludeFolders == true) || (bExcludeExtensions == true))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Returns true as soon as any pattern in the list matches the text, and false for empty
        /// text or when no pattern matches.
        /// </summary>
        private bool isArrayCompare(string strInFileInfo, String[] thearray)
        {
            TypeFileMask thevalue;
            string mystring;
            int mystringlength = 0;
            int FileInfolength = strInFileInfo.Length;

            strInFileInfo = strInFileInfo.ToUpper();

            if (strInFileInfo == "")
            {
                return false;
            }

            //
            // determine the check to perform
            //
            foreach (string myrec in thearray)
            {
                // Empty entries left by the split are skipped, so determinemask never receives an
                // empty string.
                if (myrec == "")
                {
                    continue;
                }
                thevalue = determinemask(myrec);
                // All stars are removed, including inner ones, so the suffix, prefix and contains
                // cases compare what is left; "*A*B" is checked as the suffix "AB".
                mystring = myrec.Replace("*", "");
                mystringlength = mystring.Length;
                switch (thevalue)
                {
                    // Regex.Escape turns each '*' into "\*", which is then replaced by ".*" and
                    // anchored at both ends. So "REP*X" matches "REPORTX" but not "REPORTX1", and
                    // a pattern without stars must equal the text.
                    case TypeFileMask.Exact:
                        // A star in the middle, as in "A*B", stands for any text there.
                        if (Regex.IsMatch(strInFileInfo, "^" + Regex.Escape(myrec).Replace(@"\*", ".*") + "$"))
                        {
                            return true;
                        }
                        break;
                    // Suffix test: with "*_OLD", "_OLD" has length 4 and "REPORT_OLD" has length
                    // 10, so Substring(6, 4) gives "_OLD", a match. A pattern longer than the text
                    // cannot match.
                    case TypeFileMask.StartswithStar:
                        if (mystringlength <= FileInfolength)
                        {
                            if (strInFileInfo.Substring(FileInfolength - mystringlength, mystringlength) == mystring)
                            {
                                return true;
                            }
                        }
                        break;
                    // Prefix test: "LOG*" leaves "LOG", and Substring(0, 3) of "LOGFILE" is "LOG",
                    // a match.
                    case TypeFileMask.EndswithStar:
                        if (mystringlength <= FileInfolength)
                        {
                            if (strInFileInfo.Substring(0, mystringlength) == mystring)
                            {
                                return true;
                            }
                        }
                        break;
                    // Contains test. A lone "*" entry, as in "A;*", leaves an empty string, which
                    // IndexOf finds at 0, so that entry matches any text.
                    case TypeFileMask.Both:
                        if (strInFileInfo.IndexOf(mystring) >= 0)
                        {
                            return true;
                        }
                        break;
                    default:
                        return false;
                }

            }
            return false;
        }

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// A leading star selects a suffix match and a trailing star a prefix match. Stars on both
        /// ends select a contains match, and no star at either end requires an exact match, where a
        /// star in the middle matches any text, so "A*B" matches "AXB".
        /// </summary>
        private TypeFileMask determinemask(string strInput)
        {

            //
            // Determines if the string is
            // 1. Start with *
            // 2. End with *
            // 3. Exact
            //

            bool bStart;
            bool bEnd;

            bStart = false;
            bEnd = false;

            int stringlength = strInput.Length;

            // A lone "*" is both the first and the last character, so it gives Both.
            if (strInput.Substring(0, 1) == "*")
            {
                bStart = true;
            }

            if (strInput.Substring(stringlength - 1, 1) == "*")
            {
                bEnd = true;
            }


            if ((bStart == false) && (bEnd == false))
            {
                return TypeFileMask.Exact;
            }

            if ((bStart == true) && (bEnd == true))
            {
                return TypeFileMask.Both;
            }

            if ((bStart == true) && (bEnd == false))
            {
                return TypeFileMask.StartswithStar;
            }

            if ((bStart == false) && (bEnd == true))
            {
                return TypeFileMask.EndswithStar;
            }
            return TypeFileMask.Exact;
        }
    }
}
