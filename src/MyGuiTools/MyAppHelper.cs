/*
 * Gathers application-wide settings and actions for a desktop program: a title from the executing
 * assembly's AssemblyTitleAttribute, a fixed company name, and a registry path built from both.
 * Install version and language are each looked up in a chain: install.xml in the base directory
 * first, then the current-user registry key, then the local-machine key, then a built-in default.
 * CopyProfiles seeds per-user profile folders from the machine-wide program data folder. OpenHelp
 * opens a help URL from the registry, or else a help file found beside the program. Most failures
 * are caught and turned into null results or skipped steps rather than thrown.
 */
using System;
using System.Xml;
using System.Windows;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;

using System.Security.Cryptography;

namespace MyGuiTools
{
    /// <summary>
    /// Holds no state, so every method recomputes its values from the assembly, the file system or
    /// the registry on each call.
    /// </summary>
    public class MyAppHelper
    {

        public MyAppHelper()
        {


        }




        /// <summary>
        /// Reads the Title of the AssemblyTitleAttribute on the assembly that contains this class,
        /// which is not necessarily the application's entry assembly. If the attribute is absent,
        /// GetCustomAttribute yields null and reading Title throws; the catch turns that into a
        /// null return.
        /// </summary>
        public string GetAppTitle()
        {
            string sTitle = null;
            


            try
            {
                System.Reflection.AssemblyTitleAttribute oTitleAttribute = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
                sTitle = oTitleAttribute.Title;
            }
            catch (System.Exception)
            {
                
            }

            return sTitle;

        }

        /// <summary>
        /// Returns a constant, but the same literal is written inline in GetAppRegKey,
        /// GetInstallVersion, GetInstallLanguage and OpenHelp, so changing it here does not reach
        /// those methods.
        /// </summary>
        public string GetAppCompany()
        {
            string sCompany = "Ralbevel Media";
            return sCompany;
           
        }



        /// <summary>
        /// Builds only the relative subkey path Software\&lt;company&gt;\&lt;title&gt;; a title of
        /// "Foo" gives Software\&lt;company&gt;\Foo. It opens no key and names no hive. It returns
        /// null when the title lookup fails.
        /// </summary>
        public string GetAppRegKey()
        {

            string sAppKey = null;

            try
            {
                System.Reflection.AssemblyTitleAttribute oTitleAttribute = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
                string sTitle = oTitleAttribute.Title;
                sAppKey = "Software\\Ralbevel Media\\" + sTitle;
            }
            catch (System.Exception)
            {
               
            }

            return sAppKey;

        }


        /// <summary>
        /// Returns the version from the first source that yields one: install.xml, then the
        /// per-user key, then the machine key, and finally the assembly version.
        /// </summary>
        public string GetInstallVersion()
        {
            string sInstallVersion = null;

            // The assembly must carry an AssemblyTitleAttribute, because this lookup sits outside
            // every try block; without the attribute the method throws NullReferenceException
            // instead of falling through to the next source.
            System.Reflection.AssemblyTitleAttribute oTitleAttribute = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            string sTitle = oTitleAttribute.Title;
            string sCompany = "Ralbevel Media";

            string sInstallFilesDir = System.AppDomain.CurrentDomain.BaseDirectory;

            // The file name is appended directly, so this relies on BaseDirectory already ending
            // in a directory separator.
            sInstallFilesDir += "install.xml";

            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(sInstallFilesDir);

                XmlElement root = document.DocumentElement;

                // The XPath is absolute from the document root, so <InstallData><Version
                // Value="2.1"/></InstallData> yields "2.1". A missing file, malformed XML or a
                // missing node (SelectSingleNode returns null) all throw and are caught below.
                sInstallVersion = root.SelectSingleNode("/InstallData/Version/@Value").Value;
            }
            catch
            {
                sInstallVersion = null;
            }


            // Each fallback runs only while every earlier source has produced nothing.
            if (sInstallVersion == null)
            {
                try
                {
                    RegistryKey oKey;
                    // OpenSubKey returns null for a missing key, and GetValue returns null for a
                    // missing value. Either case throws on the next member access, is caught, and
                    // leaves null for the next fallback.
                    oKey = Registry.CurrentUser.OpenSubKey("Software\\" + sCompany + "\\" + sTitle);
                    sInstallVersion = oKey.GetValue("InstallVersion").ToString();

                }
                catch
                {
                    sInstallVersion = null;
                }
            }

            if (sInstallVersion == null)
            {
                try
                {
                    RegistryKey oKey;
                    // The same lookup under the machine-wide hive, reached only when the per-user
                    // key gives no InstallVersion.
                    oKey = Registry.LocalMachine.OpenSubKey("Software\\" + sCompany + "\\" + sTitle);
                    sInstallVersion = oKey.GetValue("InstallVersion").ToString();
                }
                catch
                {
                    sInstallVersion = null;
                }
            }


            if (sInstallVersion == null)
            {
                
                sInstallVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

            
           return sInstallVersion;

        }




        /// <summary>
        /// Follows the same chain as GetInstallVersion but reads the Language node and the
        /// LanguageId value. It ends in a fixed default id instead of the assembly version, and has
        /// the same precondition on the title attribute.
        /// </summary>
        public string GetInstallLanguage()
        {
            string sLanguageId = null;

            System.Reflection.AssemblyTitleAttribute oTitleAttribute = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            string sTitle = oTitleAttribute.Title;
            string sCompany = "Ralbevel Media";


            string sInstallFilesDir = System.AppDomain.CurrentDomain.BaseDirectory;

            sInstallFilesDir += "install.xml";

            
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(sInstallFilesDir);

                XmlElement root = document.DocumentElement;

                sLanguageId = root.SelectSingleNode("/InstallData/Language/@Value").Value;
            }
            catch
            {
                sLanguageId = null;
            }


            if (sLanguageId == null)
            {
                try
                {
                    RegistryKey oKey;
                    oKey = Registry.CurrentUser.OpenSubKey("Software\\" + sCompany + "\\" + sTitle);
                    // ToString also converts a numeric registry value, so a DWORD of 1033 is
                    // returned as the string "1033".
                    sLanguageId = oKey.GetValue("LanguageId").ToString();
                }
                catch
                {
                    sLanguageId = null;
                }
            }

            if (sLanguageId == null)
            {
                try
                {
                    RegistryKey oKey;
                    oKey = Registry.LocalMachine.OpenSubKey("Software\\" + sCompany + "\\" + sTitle);
                    sLanguageId = oKey.GetValue("LanguageId").ToString();
                }
                catch
                {
                    sLanguageId = null;
                }
            }


            if (sLanguageId == null)
            {

                sLanguageId = "1031";
            }


            return sLanguageId;

        }

        /// <summary>
        /// Prepares the per-user profile tree under roaming ApplicationData, with Photo, Audio and
        /// Video subfolders, then copies every *.xml from the matching machine-wide folders into
        /// it.
        /// </summary>
        public void CopyProfiles()
        {
            string sAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // The per-user base ends in a separator so subpaths can be appended. A null title
            // concatenates as an empty string.
            sAppDataPath = sAppDataPath + "\\" + GetAppCompany() + "\\" + GetAppTitle() + "\\";

            System.IO.DirectoryInfo folderLocalAppData = new System.IO.DirectoryInfo(sAppDataPath);
            // A failure to create the base folder is swallowed, but the later Create calls are not
            // wrapped, so a folder that cannot be created surfaces there as an exception.
            try
            {
                if (!folderLocalAppData.Exists)
                {
                    folderLocalAppData.Create();
                }
            }
            catch
            {
                
            }

            // The machine-wide source uses the same company and title suffix under
            // CommonApplicationData; this method only reads it and never creates it.
            string sProgramDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            sProgramDataPath = sProgramDataPath + "\\" + GetAppCompany() + "\\" + GetAppTitle() + "\\";



            System.IO.DirectoryInfo folderProfiles = new System.IO.DirectoryInfo(sAppDataPath + "Profiles");
            if (!folderProfiles.Exists)
            {
                folderProfiles.Create();
            }


            System.IO.DirectoryInfo folderPhotoProfiles = new System.IO.DirectoryInfo(sAppDataPath + "Profiles\\Photo\\");
            System.IO.DirectoryInfo folderAudioProfiles = new System.IO.DirectoryInfo(sAppDataPath + "Profiles\\Audio\\");
            System.IO.DirectoryInfo folderVideoProfiles = new System.IO.DirectoryInfo(sAppDataPath + "Profiles\\Video\\");

            System.IO.DirectoryInfo folderGlobalPhotoProfiles = new System.IO.DirectoryInfo(sProgramDataPath + "Profiles\\Photo\\");
            System.IO.DirectoryInfo folderGlobalAudioProfiles = new System.IO.DirectoryInfo(sProgramDataPath + "Profiles\\Audio\\");
            System.IO.DirectoryInfo folderGlobalVideoProfiles = new System.IO.DirectoryInfo(sProgramDataPath + "Profiles\\Video\\");


            // Each category folder must exist before copying, because File.Copy does not create
            // the destination directory.
            if (!folderPhotoProfiles.Exists)
            {
                folderPhotoProfiles.Create();
            }

            if (!folderAudioProfiles.Exists)
            {
                folderAudioProfiles.Create();
            }

            if (!folderVideoProfiles.Exists)
            {
                folderVideoProfiles.Create();
            }


            // Each category copies in its own try block. A missing global folder makes GetFiles
            // throw and skips only that category, while a failed copy stops the remaining files of
            // that category but not the other categories.
            try
            {
                System.IO.FileInfo[] fiArrProfiles = folderGlobalPhotoProfiles.GetFiles("*.xml");


                foreach (System.IO.FileInfo fi in fiArrProfiles)
                {
                    string sourceFile = sProgramDataPath + "Profiles\\Photo\\" + fi.Name;
                    string destinationFile = sAppDataPath + "Profiles\\Photo\\" + fi.Name;

                    // Overwrite is true, so each call replaces user copies with same-named global
                    // files. Files that exist only in the user folder are left untouched.
                    System.IO.File.Copy(sourceFile, destinationFile, true);

                }


            }
            catch
            {
                
            }


            try
            {
                System.IO.FileInfo[] fiArrProfiles = folderGlobalAudioProfiles.GetFiles("*.xml");


                foreach (System.IO.FileInfo fi in fiArrProfiles)
                {
                    string sourceFile = sProgramDataPath + "Profiles\\Audio\\" + fi.Name;
                    string destinationFile = sAppDataPath + "Profiles\\Audio\\" + fi.Name;

                    System.IO.File.Copy(sourceFile, destinationFile, true);

                }


            }
            catch
            {
                
            }


            try
            {
                System.IO.FileInfo[] fiArrProfiles = folderGlobalVideoProfiles.GetFiles("*.xml");


                foreach (System.IO.FileInfo fi in fiArrProfiles)
                {
                    string sourceFile = sProgramDataPath + "Profiles\\Video\\" + fi.Name;
                    string destinationFile = sAppDataPath + "Profiles\\Video\\" + fi.Name;

                    

                    // The same rule applies to video: a global Video\a.xml replaces the user's
                    // Video\a.xml, while a user-only Video\b.xml stays.
                    System.IO.File.Copy(sourceFile, destinationFile, true);

                }


            }
            catch
            {
                
            }


        }


        /// <summary>
        /// Opens help from a HelpURL registry value (current user first, then local machine) or
        /// from a .chm file, or else a .pdf file, in the base directory. The URL wins whenever it
        /// is present, and the method returns silently when neither exists.
        /// </summary>
        public void OpenHelp()
        {

            string sStartHelpFile = null;
            string sHelpFileLanguageExtention = "";


            string sHelpURL = null;

            System.Reflection.AssemblyTitleAttribute oTitleAttribute = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            string sTitle = oTitleAttribute.Title;

            string sCompany = "Ralbevel Media";

            if (sHelpURL == null)
            {
                RegistryKey oKey;
                // OpenSubKey sits outside the try but returns null for a missing key rather than
                // throwing. The GetValue call on that null then throws inside the try and yields
                // null.
                oKey = Registry.CurrentUser.OpenSubKey("Software\\" + sCompany + "\\" + sTitle);
                try
                {
                    sHelpURL = oKey.GetValue("HelpURL").ToString();
                }
                catch
                {
                    sHelpURL = null;
                }
            }

            if (sHelpURL == null)
            {
                RegistryKey oKey;
                oKey = Registry.LocalMachine.OpenSubKey("Software\\" + sCompany + "\\" + sTitle);
                try
                {
                    sHelpURL = oKey.GetValue("HelpURL").ToString();
                }
                catch
                {
                    sHelpURL = null;
                }
            }


            string installFilesDir = System.AppDomain.CurrentDomain.BaseDirectory;

           

            Process pHelp = new Process();

            System.IO.DirectoryInfo oDir = new System.IO.DirectoryInfo(installFilesDir);



            // The file search runs even when a HelpURL was found; its result then goes unused,
            // because the URL takes precedence at the end.
            if (sStartHelpFile == null)
            {
                try
                {
                    bool bHelpstart = false;
                    System.IO.FileInfo[] filesInfo = oDir.GetFiles("*.chm");
                    {
                        foreach (System.IO.FileInfo fileInfo in filesInfo)
                        {

                            // The first enumerated file becomes the default, so some .chm is
                            // opened even when no preferred name matches.
                            if (sStartHelpFile == null)
                            {
                                sStartHelpFile = fileInfo.Name;
                            }

                            // Once a file has matched the language tag, bHelpstart stops the
                            // English names from replacing it. An empty tag matches no file.
                            if (!bHelpstart)
                            {
                                // Names are compared lower-cased, so EN-us.chm also matches, and
                                // among several English-tagged files the last one in GetFiles
                                // order wins. For example, de-DE.chm followed by en-US.chm selects
                                // en-US.chm, while a lone manual.chm selects manual.chm.
                                if (fileInfo.Name.ToLower().StartsWith("en-US".ToLower()) || fileInfo.Name.ToLower().EndsWith("en-US.chm".ToLower()))
                                {
                                    sStartHelpFile = fileInfo.Name;
                                }
                                if (fileInfo.Name.ToLower().StartsWith("en-EN".ToLower()) || fileInfo.Name.ToLower().EndsWith("en-EN.chm".ToLower()))
                                {
                                    sStartHelpFile = fileInfo.Name;
                                }
                                if (fileInfo.Name.ToLower().StartsWith("en-GB".ToLower()) || fileInfo.Name.ToLower().EndsWith("en-GB.chm".ToLower()))
                                {
                                    sStartHelpFile = fileInfo.Name;
                                }
                            }






                            if (sHelpFileLanguageExtention.Length > 0 && (fileInfo.Name.ToLower().StartsWith(sHelpFileLanguageExtention.ToLower()) || fileInfo.Name.ToLower().EndsWith(sHelpFileLanguageExtention.ToLower() + ".chm")))
                            {
                                sStartHelpFile = fileInfo.Name;
                                bHelpstart = true;
                            }
                        }
                    }

                }
                catch
                {
                    // Any error while listing files resets the choice, so the following pass can
                    // try again.
                    sStartHelpFile = null;
                }


                // A second scan keyed on 1033 runs only when the first left nothing chosen; like
                // the first, it takes the first file as default.
                if (sStartHelpFile == null)
                {
                    try
                    {
                        bool bHelpstart = false;
                        System.IO.FileInfo[] filesInfo = oDir.GetFiles("*.chm");
                        {
                            foreach (System.IO.FileInfo fileInfo in filesInfo)
                            {

                                if (sStartHelpFile == null)
                                {
                                    sStartHelpFile = fileInfo.Name;
                                }

                                if (!bHelpstart)
                                {
                                    if (fileInfo.Name.ToLower().StartsWith("1033") || fileInfo.Name.ToLower().EndsWith("1033.chm"))
                                    {
                                        sStartHelpFile = fileInfo.Name;
                                    }
                                }





                                if (sHelpFileLanguageExtention.Length > 0 && (fileInfo.Name.ToLower().StartsWith(sHelpFileLanguageExtention.ToLower()) || fileInfo.Name.ToLower().EndsWith(sHelpFileLanguageExtention.ToLower() + ".chm")))
                                {
                                    sStartHelpFile = fileInfo.Name;
                                    bHelpstart = true;
                                }
                            }
                        }

                    }
                    catch
                    {
                        sStartHelpFile = null;
                    }
                }

            }



            // PDFs are searched only when no .chm was chosen, using the same two passes with .pdf
            // suffixes.
            if (sStartHelpFile == null)
            {
                try
                {
                    bool bHelpstart = false;
                    System.IO.FileInfo[] filesInfo = oDir.GetFiles("*.pdf");
                    {
                        foreach (System.IO.FileInfo fileInfo in filesInfo)
                        {

                            if (sStartHelpFile == null)
                            {
                                sStartHelpFile = fileInfo.Name;
                            }

                            if (!bHelpstart)
                            {
                                if (fileInfo.Name.ToLower().StartsWith("en-US".ToLower()) || fileInfo.Name.ToLower().EndsWith("en-US.pdf".ToLower()))
                                {
                                    sStartHelpFile = fileInfo.Name;
                                }
                                if (fileInfo.Name.ToLower().StartsWith("en-EN".ToLower()) || fileInfo.Name.ToLower().EndsWith("en-EN.pdf".ToLower()))
                                {
                                    sStartHelpFile = fileInfo.Name;
                                }
                                if (fileInfo.Name.ToLower().StartsWith("en-GB".ToLower()) || fileInfo.Name.ToLower().EndsWith("en-GB.pdf".ToLower()))
                                {
                                    sStartHelpFile = fileInfo.Name;
                                }
                            }






                            if (sHelpFileLanguageExtention.Length > 0 && (fileInfo.Name.ToLower().StartsWith(sHelpFileLanguageExtention.ToLower()) || fileInfo.Name.ToLower().EndsWith(sHelpFileLanguageExtention.ToLower() + ".pdf")))
                            {
                                sStartHelpFile = fileInfo.Name;
                                bHelpstart = true;
                            }
                        }
                    }

                }
                catch
                {
                    sStartHelpFile = null;
                }


                if (sStartHelpFile == null)
                {
                    try
                    {
                        bool bHelpstart = false;
                        System.IO.FileInfo[] filesInfo = oDir.GetFiles("*.pdf");
                        {
                            foreach (System.IO.FileInfo fileInfo in filesInfo)
                            {

                                if (sStartHelpFile == null)
                                {
                                    sStartHelpFile = fileInfo.Name;
                                }

                                if (!bHelpstart)
                                {
                                    // This is the PDF counterpart of the 1033 pass, again reached
                                    // only when the English-tag PDF scan chose nothing.
                                    if (fileInfo.Name.ToLower().StartsWith("1033") || fileInfo.Name.ToLower().EndsWith("1033.pdf"))
                                    {
                                        sStartHelpFile = fileInfo.Name;
                                    }
                                }





                                if (sHelpFileLanguageExtention.Length > 0 && (fileInfo.Name.ToLower().StartsWith(sHelpFileLanguageExtention.ToLower()) || fileInfo.Name.ToLower().EndsWith(sHelpFileLanguageExtention.ToLower() + ".pdf")))
                                {
                                    sStartHelpFile = fileInfo.Name;
                                    bHelpstart = true;
                                }
                            }
                        }

                    }
                    catch
                    {
                        sStartHelpFile = null;
                    }
                }

            }




            // With neither a URL nor a file there is nothing to open, so the method returns
            // without starting a process.
            if (sHelpURL == null && sStartHelpFile == null)
            {
                return;
            }


            if (sHelpURL == null)
            {
                // A local file is opened by its full path, formed by prefixing the base directory
                // directly to the chosen name.
                sHelpURL = installFilesDir + sStartHelpFile;
            }





            // FileName alone may be a URL or a document path. Any failure of Start, for instance
            // when no program is associated with the file, is swallowed.
            pHelp.StartInfo.FileName = sHelpURL;
            try
            {
                pHelp.Start();
            }
            catch
            {
            }
            // Dispose releases only the Process object; a help viewer that has started keeps
            // running.
            pHelp.Dispose();
        }





    }
}
