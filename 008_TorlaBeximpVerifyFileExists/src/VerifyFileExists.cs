using System;
using System.IO;
using System.Linq;
using System.ComponentModel.Composition;
using TorlaBex.Library.Interfaces;
using TorlaBex.Library.MEF;
using TorlaBex.Library.ModelsDB;
using TorlaBex.Library.XML;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;


namespace TorlaBex.impVerifyFileExists
{
	/// <summary>
	/// Import the functionality of our plug-in 
	/// </summary>
	[ExportMetadata("Version", 1)] // Export current version of plug-in

	[Export(typeof(IExecute))] // Export IExecute interface

	[ExportMetadata("PlugInType", "VerifyFileExists")] // Export the plug-in type as "VerifyFileExists"

	public class piVerifyFileExists : IExecute
	{
		#region Private Variables

		string _name = null;
		int _NumHoursBack = 0;
		string _ProcessFolder = "";
		string IncludePathsNFilenames = "";
		int _NumFilesNotCreated = 0;
		StringBuilder objstring;
		int _NumFilesToVerify = 0;
		List<filestructure> _objCleanedMasks;
		private IfLogger _log;
		#endregion

		#region Implementation of IExecute

		// logger implementation is handled by motherfactory class
		[Import]
		public IfLogger objLog
		{
			get { return _log; }
			set { _log = value; }
		}

		void ProcessFile(FileInfo file, pcPlugInValue plugininfo)
		{
			foreach (filestructure mask in _objCleanedMasks)
			{
				if (mask.FileMatchesPattern(_ProcessFolder, file))
				{
					//Calculate the age of the file in hours from its last write time
					TimeSpan objTimeSpan = DateTime.Now - file.LastWriteTime;
					Double NumHours = objTimeSpan.TotalHours;

					// Age is measured from last write time, so e.g. 23.5 hours passes a 24-hour
					// window and 24.01 does not; a file in the future gives a negative age and
					// also passes.
					if (NumHours <= _NumHoursBack)
					{
						// One file may satisfy several masks, each marked found and each adding
						// one to the verified count, so "Files Verified" counts matches, not
						// distinct files.
						mask.wasfilefound = true;
						_NumFilesToVerify = _NumFilesToVerify + 1;
						string strTemp;
						strTemp = "File Found: [" + file.FullName + "], Pattern: [" + mask._OriginalPattern + "], [" + NumHours.ToString("0.00") + "] hours old and last created [" + file.LastWriteTime.ToString() + "]";
						objstring.AppendLine(strTemp);
					}

				}
			}

		}
		public string Execute(pcJobAction jobaction, pcPlugInValue plugininfo)
		{
			string strReturn = "";
			// State is reset on every call because the instance keeps fields between runs; Execute
			// is not safe to call on the same instance at once.
			_ProcessFolder = "";
			objstring = new StringBuilder();
			_objCleanedMasks = new List<filestructure>();
			_NumFilesNotCreated = 0;
			_NumFilesToVerify = 0;

			_name = Environment.MachineName + " VerifyFileExists v1, START, Job ID:" + jobaction.Id.ToString() + " Plugin ID:" + plugininfo.Id.ToString() + Environment.NewLine + plugininfo.PlugInText;
			objstring.AppendLine("");
			objstring.AppendLine("");
			objstring.AppendLine("New files created as of [" + DateTime.Now + "]");
			objstring.AppendLine("--------------------------------------------------");

			try
			{
				objLog.WriteLine("Start: " + _name);

				//**************************************************
				//Get relevant settings from the plugin data
				//**************************************************
				#region Get relevant settings from the plugin data

				//Process XML PlugInText
				//Sample entry
				//<?xml version="1.0" encoding="utf-8"?>
				//<EFileRetention>
				//  <PROCESSFOLDER>c:\temp\archive\</PROCESSFOLDER>
				//  <INCLUDEPATHSNFILENAMES>
				//    dude*dude.zip;dude*dude.7z
				//  </INCLUDEPATHSNFILENAMES>
				//  <NUMHOURSBACK>24</NUMHOURSBACK>
				//</EFileRetention>

				//Stuff into a dictionary
				Dictionary<string, string> objPlugInvaluesXML = fXMLParser.ConvertXMLtoDictionary(plugininfo.PlugInText);
				_ProcessFolder = objPlugInvaluesXML["PROCESSFOLDER"];
				_NumHoursBack = Int32.Parse(objPlugInvaluesXML["NUMHOURSBACK"]);
				IncludePathsNFilenames = objPlugInvaluesXML["INCLUDEPATHSNFILENAMES"];

				//Format the settings
				IncludePathsNFilenames = IncludePathsNFilenames.Trim().ToUpper();
				// Upper-casing both the folder and the masks lets the matcher compare against
				// upper-cased file names and folders; the relative folder is cut by this string's
				// length, so it must keep the trailing backslash added below.
				_ProcessFolder = _ProcessFolder.Trim().ToUpper();
				// Throws on an empty PROCESSFOLDER, since Length - 1 is then -1; the outer catch
				// turns that into a logged error.
				if (_ProcessFolder.Substring(_ProcessFolder.Length - 1, 1) != "\\")
				{
					_ProcessFolder = _ProcessFolder + "\\";
				}
				#endregion

				//******************************************************
				//Parse and process the IncludePathsNFilenames settings
				//******************************************************
				#region Parse and process the IncludePathsNFilenames settings
				if (IncludePathsNFilenames == "")
				{
					string strError = _name + Environment.NewLine + " The IncludePathsNFileNames field was not specified in the XML of the PlugInText field; the field needs to include the folder|filename|extensions sought.  Multiple entries can be separated with a semicolon ; and fields can be separated with pipe | ";
					objLog.WriteError(0, strError);
					throw new Exception(strError);
				}

				var arrMasks = IncludePathsNFilenames.Split(';');
				int intMask = arrMasks.Length;
				try
				{
					foreach (string strMask in arrMasks)
					{
						filestructure objFileMask = new filestructure();
						// Empty entries from a leading, trailing or doubled semicolon are skipped
						// so they do not become masks that match everything.
						if (strMask == "")
						{
							objLog.WriteLine("File mask was empty and it will be skipped.");
						}
						else
						{
							// Entries are not trimmed, so spaces or line breaks around a semicolon
							// stay part of the folder or extension field.
							objFileMask.init(strMask);
							_objCleanedMasks.Add(objFileMask);
						}
					}
				}
				catch (Exception err)
				{
					string strError = "There was an issue trying to parse and process the IncludePathsNFileNames field.  " + Environment.NewLine + err.Message + Environment.NewLine + err.StackTrace;
					objLog.WriteError(0, strError);
					throw new Exception(strError);
				}

				try
				{
					// A missing folder is reported as an error here, before the walk, which would
					// otherwise just log and find nothing.
					if (Directory.Exists(_ProcessFolder) == false)
					{
						string strError = _name + Environment.NewLine + "Process Folder [" + _ProcessFolder + "] does not exist.";
						objLog.WriteError(0, strError);
						throw new Exception(strError);

					}
				}
				catch (Exception)
				{
					string strError = _name + Environment.NewLine + "Process Folder [" + _ProcessFolder + "] does not exist.";
					objLog.WriteError(0, strError);
					throw new Exception(strError);
				}


				#endregion
				//******************************************************
				//Now walk through the directory and verify that the new files were created.
				//******************************************************
				#region Now walk through the directory and verify that the new files were created.
				try
				{
					objLog.WriteLine("Verifying that the new files were created...");
					DirectoryInfo root = new DirectoryInfo(_ProcessFolder);
				   WalkDirectoryTree(root, plugininfo);
				}
				catch (Exception err)
				{
					string strError = _name + Environment.NewLine + " Unhandled Error trying to verify that the new files were created." + Environment.NewLine + err.Message + Environment.NewLine + err.StackTrace;
					objLog.WriteError(0, strError);
					throw new Exception(strError);
				}

				// Count the non-existing files
				_NumFilesNotCreated = 0;
				foreach (filestructure filemask in _objCleanedMasks)
				{
					if (filemask.wasfilefound==false)
					{ _NumFilesNotCreated++; }
				}

				//Output a list of issues
				if (_NumFilesNotCreated > 0)
				{
					objstring.AppendLine("");
					objstring.AppendLine("");
					objstring.AppendLine("*ISSUE* Files Not Found");
					objstring.AppendLine("--------------------------------------------------");
					foreach (filestructure filemask in _objCleanedMasks)
					{
						if (filemask.wasfilefound==false)
						{ objstring.AppendLine("File Missing.  Pattern: [" + filemask._OriginalPattern + "]"); }
					}
				}

				objstring.AppendLine("");
				objstring.AppendLine("");
				objstring.AppendLine("Totals");
				objstring.AppendLine("--------------------------------------------------");
				objstring.AppendLine("Files Verified:" + _NumFilesToVerify.ToString());
				objstring.AppendLine("Files Missing:" + _NumFilesNotCreated.ToString());


				objstring.AppendLine("");
				objstring.AppendLine("");
				objstring.AppendLine("--------------------------------------------------");
				objstring.AppendLine(_name);
				strReturn = objstring.ToString();

				#endregion
			}
			catch (Exception err)
			{
				string strError = _name + Environment.NewLine + err.Message + Environment.NewLine + err.StackTrace;
				objLog.WriteError(0, strError);
				throw new Exception(strError);
			}
			return strReturn;
		}

		void WalkDirectoryTree(System.IO.DirectoryInfo root, pcPlugInValue plugininfo)
		{
			String strError;
			System.IO.FileInfo[] files = null;
			System.IO.DirectoryInfo[] subDirs = null;

			// First, process all the files directly under this folder
			try
			{
				// If listing fails, files stays null and the branch below is skipped, so neither
				// files nor subfolders of this folder are searched.
				files = root.GetFiles("*.*");
			}
				// This is thrown if even one of the files requires permissions greater
				// than the application provides.
			catch (UnauthorizedAccessException e)
			{
				//List componets of the file that was processed when the error happened
				strError = _name + Environment.NewLine + " Error:Unauthorized Access.  " + root.ToString() + e.Message + Environment.NewLine + " StackTrace:" + e.StackTrace;
				objLog.WriteError(0, strError);

			}
			catch (DirectoryNotFoundException e)
			{
				//List componets of the file that was processed when the error happened
				strError = _name + Environment.NewLine + " Error:Directory Not Found.  " + root.ToString() + e.Message + Environment.NewLine + " StackTrace:" + e.StackTrace;
				objLog.WriteError(0, strError);

			}

			if (files != null)
			{
				foreach (System.IO.FileInfo fi in files)
				{
					// Next, get all the files in this directory and check if they meet the mask
					try
					{
						// A failure on one file is logged and the walk goes on with the next.
						ProcessFile(fi, plugininfo);
					}
					catch (Exception err)
					{
						strError = _name + Environment.NewLine + " Unhandled Error Professing File  [" + fi.FullName + "] " + Environment.NewLine + err.Message + Environment.NewLine + " StackTrace:" + err.StackTrace;
						objLog.WriteError(0, strError);
					}
				}

				// Now find all the subdirectories under this directory and do the next loop
				subDirs = root.GetDirectories();
				foreach (System.IO.DirectoryInfo dirInfo in subDirs)
				{
					WalkDirectoryTree(dirInfo, plugininfo);
				}
			}
		}

		public bool IsDirectoryEmpty(string path)
		{
			return !Directory.EnumerateFileSystemEntries(path).Any();
		}

		public void Dispose()
		{
			// Normally, code would be here to release resources in the absence of a destructor.
			// This plugin does not use unmanaged resources, so no code is needed.
		}

		# endregion
	}
	/// <summary>
	/// This class ties up all aspects of a formmatted filename/file path
	/// </summary>
	public class filestructure
	{
		public string _Maskpath = null;
		public string _Maskextension = null;
		public string _Maskfilename = null;
		public bool wasfilefound = false;
		public string _OriginalPattern = null;
		public filestructure() { }
		/// <summary>
		/// Pattern is folder|filename|extension; missing trailing fields stay null, and the return
		/// value is the field count.
		/// </summary>
		public int init(string input)
		{
			_OriginalPattern = input;

			var arrMasks = input.Split('|');

			_Maskpath = arrMasks[0];
			if (arrMasks.Length >= 2)
			{ _Maskfilename = arrMasks[1]; }

			if (arrMasks.Length >= 3)
			{
				_Maskextension = arrMasks[2];
				//Remove dot for comparison
				if (_Maskextension != "" && _Maskextension.Substring(0, 1) == ".")
				{
					_Maskextension = _Maskextension.Substring(1);
				}
			}
			return arrMasks.Length;
		}
		public Library.Enums.TypeFileMask getfoldermask()
		{
			return determinemask(_Maskpath);
		}
		public Library.Enums.TypeFileMask get_Maskfilenamemask()
		{
			return determinemask(_Maskfilename);
		}
		public Library.Enums.TypeFileMask get_Maskextensionmask()
		{
			// Extensions are compared without wildcards apart from a whole "*".
			return Library.Enums.TypeFileMask.Exact;
		}

		public bool FileMatchesPattern(string processfolder, System.IO.FileInfo file)
		{
			bool blnFileNameisAMatch = false;
			bool blnFolderisAMatch = false;
			bool blnExtensionisAMatch = false;
			int processfolderlength = processfolder.Length;

			string strtempExt = file.Extension;

			strtempExt = strtempExt.ToUpper();
			try
			{

				//remove dot for string comparison
				if (strtempExt != "" && strtempExt.Substring(0, 1) == ".")
				{
					strtempExt = strtempExt.Substring(1);
				}

				//if extension matches or matching asterisk we count it as a match
				if (strtempExt == this._Maskextension || this._Maskextension == "" || this._Maskextension == "*")
				{
					blnExtensionisAMatch = true;
				}

				//Munge the file name separate from the folder
				string strFilename = file.Name;

				//If extension does not exist there is a periority issue as we want the extension to be in the filename only if the filename contains an extension
				if (strFilename != "" && strtempExt != "")
				{
					// Replace removes every occurrence of the extension text, not just the ending,
					// and it is case-sensitive, so it runs before upper-casing while the name
					// still matches file.Extension.
					strFilename = strFilename.Replace(file.Extension, "");
				}

				strFilename = strFilename.ToUpper();
				// An exact match or "" or "*" matches any name; a null mask (no second field)
				// skips this and reaches determinemask, which throws, so the catch below returns
				// false.
				if (strFilename == _Maskfilename || _Maskfilename == "" || _Maskfilename == "*")
				{
					blnFileNameisAMatch = true;
				}
				else
				{
					blnFileNameisAMatch = filetomaskCompare(strFilename, _Maskfilename);
				}


				// The file's folder relative to the process folder, e.g. process folder
				// "C:\TEMP\ARCHIVE\" (16 chars) and directory "C:\TEMP\ARCHIVE\DB" give "DB"; a
				// file directly in the root gives "" because DirectoryName has no trailing
				// backslash and is shorter than the process folder.
				string strfoldertemp = file.DirectoryName.Length > processfolderlength ? file.DirectoryName.Substring(processfolderlength) : "";
				strfoldertemp = strfoldertemp.ToUpper();
				if (strfoldertemp == _Maskpath || _Maskpath == "" || _Maskpath == "*")
				{
					blnFolderisAMatch = true;
				}
				else
				{
					blnFolderisAMatch = filetomaskCompare(strfoldertemp, _Maskpath);
				}
			}
			catch (Exception )
			{
				// Any exception while matching, such as a null or empty mask reaching
				// determinemask, counts as no match rather than stopping the walk.
				return false;
			}


			//Return true if all three criteria are met
			if (blnFolderisAMatch && blnFileNameisAMatch != false && blnExtensionisAMatch)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool filetomaskCompare(string strInFileInfo, string filterfromxml)
		{
			Library.Enums.TypeFileMask typeMask;
			string temp;
			int intpositionSearch = 0;
			int intlenfilesInfo = strInFileInfo.Length;

			strInFileInfo = strInFileInfo.ToUpper();
			typeMask = determinemask(filterfromxml);

			//split on the asterisk
			temp = filterfromxml.Replace("*", "");

			//Search position
			intpositionSearch = temp.Length;

			switch (typeMask)
			{
				case Library.Enums.TypeFileMask.Exact:
					// A "*" inside the mask, as in "DUDE*DUDE", stands for any text there.
					if (Regex.IsMatch(strInFileInfo, "^" + Regex.Escape(filterfromxml).Replace(@"\*", ".*") + "$"))
					{ return true; }
					break;
				case Library.Enums.TypeFileMask.SuffixWild:
					// Guards Substring so a mask longer than the input is a non-match instead of
					// an out-of-range exception; e.g. "*.BAK" gives temp ".BAK" (4), checked
					// against the last 4 characters.
					if (intpositionSearch <= intlenfilesInfo)
					{
						if (strInFileInfo.Substring(intlenfilesInfo - intpositionSearch, intpositionSearch) == temp)
						{
							return true;
						}
					}
					break;
				case Library.Enums.TypeFileMask.prefixWild:
					if (intpositionSearch <= intlenfilesInfo)
					{
						if (strInFileInfo.Substring(0, intpositionSearch) == temp)
						{
							return true;
						}
					}
					break;
				case Library.Enums.TypeFileMask.Contains:
					if (strInFileInfo.IndexOf(temp) >= 0)
					{
						return true;
					}
					break;
				default:
					return false;
			}
			return false;
		}

		private Library.Enums.TypeFileMask determinemask(string strInput)
		{
			bool blnAsterickBEGINNING = false;
			bool blnAsterickEND = false;

			int lenstrInput = strInput.Length;

			// Throws on an empty input, since Substring(0, 1) needs at least one character;
			// callers only pass masks already known not to be "" or "*".
			if (strInput.Substring(0, 1) == "*")
			{
				blnAsterickBEGINNING = true;
			}

			// A single "*" is both start and end, so it gives Contains with an empty search text,
			// which matches anything.
			if (strInput.Substring(lenstrInput - 1, 1) == "*")
			{
				blnAsterickEND = true;
			}

			//No asterick at either end defaults to Exact, where one in the middle matches any text
			if (!blnAsterickBEGINNING && !blnAsterickEND)
			{
				return Library.Enums.TypeFileMask.Exact;
			}

			//Find in the middle BOTH beginning and ending astericks
			if (blnAsterickBEGINNING && blnAsterickEND)
			{
				return Library.Enums.TypeFileMask.Contains;
			}

			//Asterick at beginning only is a suffix
			if (blnAsterickBEGINNING && !blnAsterickEND)
			{
				return Library.Enums.TypeFileMask.SuffixWild;
			}

			//Asterick at ending only is a prefix
			if (!blnAsterickBEGINNING && blnAsterickEND)
			{
				return Library.Enums.TypeFileMask.prefixWild;
			}

			//If all others fail we revert to none - no matching
			return Library.Enums.TypeFileMask.Exact;
		}
	}
}
