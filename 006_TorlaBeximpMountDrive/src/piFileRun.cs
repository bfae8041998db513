/*
 * Runs an external program described by a plugin's XML settings, optionally captures its standard
 * output and error, and returns a text report of the run. Execute parses the settings into a
 * dictionary, joins the directory and program name into a path, checks that both exist, starts the
 * process without a window and waits for it to end. Any failure is logged through the imported
 * logger and rethrown as a new Exception. All state lives in instance fields that are reset at the
 * start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorlaBex.Library.MEF;
using System.ComponentModel.Composition;
using TorlaBex.Library.Interfaces;
using TorlaBex.Library.ModelsDB;
using System.IO;
using System.Diagnostics;
using System.Threading;
using TorlaBex.Library.XML;


namespace TorlaBex.impMountDrive
{
    /// <summary>
    /// These metadata pairs let the MEF host pick this IExecute export by PlugInType "FileRun" and
    /// Version 1.
    /// </summary>
    [ExportMetadata("Version",1)]
    [Export(typeof(IExecute))]
    [ExportMetadata("PlugInType", "FileRun")]
    public class piFileRun : IExecute
    {
        private string _name;
        private string _strResult;
        private string _output;
        private bool _CaptureOutput;

        /// <summary>
        /// Composition must set this before Execute runs, because Execute logs before any other
        /// step.
        /// </summary>
        [Import]
        public IfLogger objLog { get; set; }

        #region variables

        private string _filename;
        private string _parameter;
        private string _programDirectory;
        #endregion

        public string Execute(pcJobAction jobaction, pcPlugInValue plugininfo)
        {

            string outData,errData;
            Dictionary<string, string> dDoc;
            string filePath;

            // This header is built first so that both the success report and the error text end
            // with the machine name, job and plugin IDs and the raw plugin XML.
            _name = Environment.MachineName + " FileRun v1, START, Job ID:" + jobaction.Id.ToString() + " Plugin ID:" + plugininfo.Id.ToString() + Environment.NewLine + plugininfo.PlugInText;

            try
            {

                _strResult = "";
                _output = "";

                // Logging.
                objLog.WriteLine("Start: " + _name);

                #region PlugIn Variables

                // Get Plugi-in Information
                dDoc = fXMLParser.ConvertXMLtoDictionary(plugininfo.PlugInText);
                // Each of these keys must be present. A missing key, or a CAPTUREOUTPUT value that
                // is not true or false, throws and goes to the outer catch.
                _CaptureOutput = bool.Parse(dDoc["CAPTUREOUTPUT"]);
                _filename  = (string)dDoc["PROGRAMNAME"];
                _parameter = (string)dDoc["PROGRAMPARAMETERS"];
                _programDirectory = dDoc["PROGRAMDIRECTORY"];

                // Adds a trailing backslash so that joining works: "C:\Tools" plus "run.exe" gives
                // "C:\Tools\run.exe". An empty directory stays empty, so the program name alone is
                // used as the path.
                if (_programDirectory.Length > 0 && _programDirectory.Substring(_programDirectory.Length-1,1) != @"\")
                {
                    _programDirectory = _programDirectory + @"\";
                }


                try
                {
                    // An empty directory skips this check. The inner catch only rethrows, so the
                    // exception reaches the outer handler.
                    if (_programDirectory != "" && Directory.Exists(_programDirectory) == false)
                    {
                        throw new Exception("The Program Directory does not exist. " + _programDirectory);
                    }

                }
                catch(Exception ex)
                {
                    throw ex;
                }

                filePath = _programDirectory + _filename;

                try
                {
                    // The check is made on the joined path, so the program must exist as a file at
                    // that path.
                    if (File.Exists(filePath) == false)
                    {
                        throw new Exception("The executable program cannot be found. " + filePath);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                #endregion

                // Call and Execute the program
                objLog.WriteLine("Begin Program Execution --> "  + DateTime.Now.ToString());

                // Start the child process.
                ProcessStartInfo info = new ProcessStartInfo(filePath, _parameter);

                // Stream redirection requires UseShellExecute to be false.
                info.UseShellExecute = false;
                info.ErrorDialog = false; // do not display dialog
                info.CreateNoWindow = true; // do not create a window

                if (_CaptureOutput == true)
                {
                    // Output is redirected only when capture is requested. Otherwise _output stays
                    // empty.
                    info.RedirectStandardError = true;
                    info.RedirectStandardInput = false;
                    info.RedirectStandardOutput = true;
                }

                Process processTemp = new Process();
                processTemp.StartInfo = info;

                bool ok = processTemp.Start();

                if (_CaptureOutput == true)
                {
                    StreamReader processError = processTemp.StandardError;
                    StreamReader processOutput = processTemp.StandardOutput;

                    string errBuffer = null;
                    // Standard error is drained on a second thread while standard output is read
                    // here, so the child can't stall on a full pipe. Join makes sure errBuffer is
                    // set before it is used.
                    Thread errThread = new Thread(() => { errBuffer = processError.ReadToEnd(); });
                    errThread.Start();
                    outData = processOutput.ReadToEnd();
                    errThread.Join();
                    errData = errBuffer;
                    // Standard output comes first and standard error after it, not interleaved by
                    // time.
                    _output = outData + errData;
                }

                processTemp.WaitForExit();
                processTemp.Dispose();

                objLog.WriteLine("End Program Execution --< ");

                _strResult = Environment.NewLine + @"Program [" + filePath + "] executed successfully at " + DateTime.Now.ToString() + @" " + Environment.NewLine + _output + Environment.NewLine + _name;


            }
            catch (Exception ex1)
            {
                // The header, message and stack trace are logged with code 0 and rethrown as the
                // message of a plain Exception.
                _output = _name + Environment.NewLine + ex1.Message + Environment.NewLine + ex1.StackTrace;
                objLog.WriteError(0, _output);

                throw new System.Exception(_output);
            }

            // This is reached only on success.
            return _strResult;
        }
    }
}
