/*
 * Builds the body of a backup notification email as an HTML page plus a matching plain-text
 * summary from a list of backup results. BuildTemplate first copies template and icon files from
 * the Templates folder beside the running assembly into the master path, but only where the master
 * copy is missing. It then wraps the header, one row per result and the footer in HTML and BODY
 * tags. BuildRowTemplate turns one result into status text, a size-formatted message and a
 * filled-in row, and returns the text line through an out parameter. The three Load methods read
 * templates from the master path and keep them in static fields until ClearTemplateCache empties
 * them, so edits on disk take effect only after that call. Image sources use cid: names, which
 * refer to MIME parts by Content-ID, so the images show only if the message carries parts with
 * those IDs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using Wormhole.Common;

namespace Lannoto.MailNotification
{
    /// <summary>
    /// This class builds the HTML and plain text notification from the header, row and footer templates.
    /// The templates are copied from the install folder to the master path on first use.
    /// </summary>
    public static class HTMLTemplateProvider
    {
        /// <summary>
        /// Each cache holds template text once it has been read from disk, and an empty string
        /// means "not loaded". A template file that is itself empty is therefore read again on
        /// every call.
        /// </summary>
        private static string cachedRowTemplate = "";
        private static string cachedHeaderTemplate = "";
        private static string cachedFooterTemplate = "";

        /// <summary>
        /// Empties all three caches so the next Load call reads the files again. Call it after the
        /// template files in the master path have been edited.
        /// </summary>
        public static void ClearTemplateCache()
        {
            cachedRowTemplate = "";
            cachedHeaderTemplate = "";
            cachedFooterTemplate = "";
        }
        /// <summary>
        /// Returns the whole HTML document and sets TextView to the plain-text version, with one
        /// line per result. Results must not be null. An empty list gives the header, an empty
        /// table and the footer.
        /// </summary>
        public static string BuildTemplate(List<global::Wormhole.Common.XMLResults> Results, out string TextView)
        {
            TextView = "";

            try
            {

                // marsMasterPath is the MailNotification folder and masterPath is its Templates
                // subfolder. Each source path below is paired with its target in masterPath.
                string marsMasterPath = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification");
                string installPath = WhCopyUtilities.PathGetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                installPath = System.IO.Path.Combine(installPath, "Templates"); 
                string masterPath = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification\\Templates");
                LogProvider.WriteToLog (installPath);

                string installPathHeaderTemplate = System.IO.Path.Combine(installPath, "HeaderTemplate.html");
                string marsMasterPathHeaderTemplate = System.IO.Path.Combine(masterPath, "HeaderTemplate.html");

                string installPathRowTemplate = System.IO.Path.Combine(installPath, "RowTemplate.html");
                string marsMasterPathRowTemplate = System.IO.Path.Combine(masterPath, "RowTemplate.html");

                string installPathFooterTemplate = System.IO.Path.Combine(installPath, "FooterTemplate.html");
                string marsMasterPathFooterTemplate = System.IO.Path.Combine(masterPath, "FooterTemplate.html");

                string installPathError = System.IO.Path.Combine(installPath, "Images\\iconError.png");
                string marsMasterPathError = System.IO.Path.Combine(masterPath, "Images\\iconError.png");

                string installPathWarning = System.IO.Path.Combine(installPath, "Images\\iconWarning.png");
                string marsMasterPathWarning = System.IO.Path.Combine(masterPath, "Images\\iconWarning.png");

                string installPathSuccess = System.IO.Path.Combine(installPath, "Images\\iconSuccess.png");
                string marsMasterPathSuccess = System.IO.Path.Combine(masterPath, "Images\\iconSuccess.png");

                string installPathLogo = System.IO.Path.Combine(installPath, "Images\\productlogo.png");
                string marsMasterPathLogo = System.IO.Path.Combine(masterPath, "Images\\productlogo.png");

                // The folders are created before any File.Copy, because copying into a missing
                // folder throws.
                if (!Directory.Exists(marsMasterPath))
                {
                    Directory.CreateDirectory(marsMasterPath);
                }

                if (!Directory.Exists(masterPath))
                {
                    Directory.CreateDirectory(masterPath);
                }

                if (!Directory.Exists(Path.Combine(masterPath, "Images")))
                {
                    Directory.CreateDirectory(Path.Combine(masterPath, "Images"));
                }

                // A resource is copied only when it exists at install and is absent from the
                // master path. This way an edited master copy is never overwritten, and File.Copy
                // never meets an existing target, which would throw.
                if (File.Exists(installPathHeaderTemplate))
                {
                    if (!File.Exists(marsMasterPathHeaderTemplate))
                    {
                        File.Copy(installPathHeaderTemplate, marsMasterPathHeaderTemplate);
                    }
                }

                if (File.Exists(installPathRowTemplate))
                {
                    if (!File.Exists(marsMasterPathRowTemplate))
                    {
                        File.Copy(installPathRowTemplate, marsMasterPathRowTemplate);
                    }
                }

                if (File.Exists(installPathFooterTemplate))
                {
                    if (!File.Exists(marsMasterPathFooterTemplate))
                    {
                        File.Copy(installPathFooterTemplate, marsMasterPathFooterTemplate);
                    }
                }

                if (File.Exists(installPathError))
                {
                    if (!File.Exists(marsMasterPathError))
                    {
                        File.Copy(installPathError, marsMasterPathError);
                    }
                }

                if (File.Exists(installPathSuccess))
                {
                    if (!File.Exists(marsMasterPathSuccess))
                    {
                        File.Copy(installPathSuccess, marsMasterPathSuccess);
                    }
                }

                if (File.Exists(installPathWarning))
                {
                    if (!File.Exists(marsMasterPathWarning))
                    {
                        File.Copy(installPathWarning, marsMasterPathWarning);
                    }
                }

                if (File.Exists(installPathLogo))
                {
                    if (!File.Exists(marsMasterPathLogo))
                    {
                        File.Copy(installPathLogo, marsMasterPathLogo);
                    }
                }
            }
            catch (Exception ex)
            {
                // A copy failure is only logged and building carries on. The Load methods then
                // fall back on their built-in or empty text.
                LogProvider.WriteToLog("Cannot Copy template resources from Program Files.  ERROR:" + ex.Message);
            }


            StringBuilder html = new StringBuilder();
            StringBuilder textView = new StringBuilder();

            html.AppendLine("<HTML>");
            html.AppendLine("<BODY>");

            // The header is empty when neither the master file nor a copied template exists,
            // because LoadHeaderTemplate's default is an empty string.
            html.AppendLine(LoadHeaderTemplate());//Build HTML View header (all of our standard header (including Lannoto Logo)

            html.AppendLine("<TABLE STYLE='width: 100%; height: 30px; margin-bottom: 0px;'>");//table that houses our row templates.  This table is full width, and its child rows each are 30px in height
            string rowText = "";
            // Each result adds one HTML row and one text line. AppendLine after an explicit
            // NewLine leaves a blank line between text entries.
            foreach (XMLResults r in Results)
            {
                //Build rows for each result set given
                rowText = "";
                html.AppendLine(BuildRowTemplate(r, out rowText));
                textView.AppendLine(rowText + System.Environment.NewLine);
            }
            html.AppendLine("</TABLE>");

            html.AppendLine(LoadFooterTemplate());//Build Footer


            html.AppendLine("</BODY>");
            html.AppendLine("</HTML>");

            // TextView is assigned only here, so if a row throws, the exception leaves the method
            // and no partial text is returned.
            TextView = textView.ToString();
            return html.ToString();

        }


        /// <summary>
        /// Converts one result into a filled-in row. The status value (0 success, 1 warning, 2
        /// failure) picks the icon and the colour of the status text, and TextView receives the
        /// same facts as one plain line.
        /// </summary>
        public static string BuildRowTemplate(XMLResults Result, out string TextView)
        {

            TextView = "";

            StringBuilder html = new StringBuilder();


            string moduleName = Result.moduleName;
            // "Main Module" is blanked so the row's module cell is empty and the text line drops
            // the parenthesised module name.
            if (moduleName == "Main Module")
            {
                moduleName = "";
            }

            string timeStampText = "";
            string backupText = "";
            string backupMessage = "";

            int status = 0; //0 - Success, 1 = Warning, 2 = error
            DateTime ts = Result.SnapshotTime;

            // The day is compared with the local date. A snapshot at 14:05 today gives "Today at
            // 14:05", one from the previous day gives "Yesterday at 14:05", and older ones use the
            // day, the full month name in the current culture, and the year.
            string dayText = "";
            string strTime = ts.ToString("HH:mm");
            if (ts.Date == DateTime.Today)
            {
                dayText = "Today";
            }
            else if (ts.Date == (DateTime.Today.AddDays(-1)))
            {
                dayText = "Yesterday";
            }
            else
            {
                dayText = ts.ToString("dd MMMM yyyy");
            }

            timeStampText = dayText + " at " + strTime;

            // A success that skipped files counts as a warning (status 1). For example,
            // TotalErrors of 3 gives "Success (3 Skipped Files)" and TotalErrors of 1 gives
            // "Success (1 Skipped File)".
            if (Result.SnapshotResult == global::Wormhole.Common.Definitions.OperationResults.success)
            {
                if (Result.TotalErrors > 0)
                {
                    backupText = string.Format("Success ({0} {1})", Result.TotalErrors, Result.TotalErrors == 1 ? "Skipped File" : "Skipped Files");
                    status = 1;
                }
                else
                {
                    backupText = "Successful Backup";
                }

                string changed = "";
                string backedUp = "";
                // The sum is scaled by powers of 1024 with strict greater-than tests, so exactly
                // 1024 bytes stays "1024 bytes". For example, 1,572,864 bytes exceeds 1,048,576
                // and becomes "1.5 MB". The decimal separator follows the current culture.
                if (Result.ChangeInLatest + Result.ChangeInHistory > 1073741824) //1024 x 1024 x 1024
                {
                    changed = (Math.Round(((double)Result.ChangeInLatest + (double)Result.ChangeInHistory) / (1048576 * 1024), 2).ToString()) + " GB";
                }
                else if (Result.ChangeInLatest + Result.ChangeInHistory > 1048576) //1024 x 1024
                {
                    changed = (Math.Round(((double)Result.ChangeInLatest + (double)Result.ChangeInHistory) / (1048576), 2).ToString()) + " MB";
                }
                else if (Result.ChangeInLatest + Result.ChangeInHistory > 1024)
                {
                    changed = (Math.Round(((double)Result.ChangeInLatest + (double)Result.ChangeInHistory) / (1024), 2).ToString()) + " KB";
                }
                else
                {
                    changed = (Math.Round(((double)Result.ChangeInLatest + (double)Result.ChangeInHistory), 2).ToString()) + " bytes";
                }

                // figure out how much was copied
                if (Result.SizeOfLatest > 1073741824) //1024 x 1024 x 1024
                {
                    backedUp = (Math.Round(((double)Result.SizeOfLatest) / (1048576 * 1024), 2).ToString()) + " GB";
                }
                else if (Result.SizeOfLatest > 1048576) //1024 x 1024
                {
                    backedUp = (Math.Round(((double)Result.SizeOfLatest) / (1048576), 2).ToString()) + " MB";
                }
                else if (Result.SizeOfLatest > 1024)
                {
                    backedUp = (Math.Round(((double)Result.SizeOfLatest) / (1024), 2).ToString()) + " KB";
                }
                else
                {
                    backedUp = (Math.Round(((double)Result.SizeOfLatest), 2).ToString()) + " bytes";
                }

                // The message is chosen in priority order: first backup, then nothing changed at
                // all, then a folder-selection change with or without file changes, and otherwise
                // a plain change count.
                if (Result.FirstBackup)
                {
                    backupMessage = string.Format("First Backup: {0} backed up.", backedUp);
                }
                else if (Result.TotalChanges == 0 && Result.TreeViewChanged == false && Result.ChangeInLatest == 0 && Result.ChangeInHistory == 0)
                {
                    backupMessage = "No changes.";
                }
                else if (Result.TreeViewChanged == true && Result.TotalChanges == 0)
                {
                    backupMessage = "Backed up a total of " + changed + " for included / excluded folders.";
                }
                else if (Result.TreeViewChanged == true && Result.TotalChanges != 0)
                {
                    backupMessage = "Backed up a total of " + changed + " for included / excluded folders and " + Result.TotalChanges.ToString() + (Result.TotalChanges == 1 ? " change." : " changes.");
                }
                else
                {
                    backupMessage = "Backed up a total of " + changed + " for " + Result.TotalChanges.ToString() + (Result.TotalChanges == 1 ? " change." : " changes.");
                }
                // Skipped files are appended to any success message. For example, "No changes."
                // becomes "No changes. (1 warning)".
                if (Result.TotalErrors > 0)
                {
                    backupMessage = backupMessage + " (" + Result.TotalErrors.ToString() + (Result.TotalErrors == 1 ? " warning" : " warnings") + ")";
                }
                // This drops the amount wording when nothing was copied. For example, "Backed up a
                // total of 0 bytes for 2 changes." becomes "Backed up 2 changes." Only the exact
                // "0 bytes" form matches.
                backupMessage = backupMessage.Replace("a total of 0 bytes for ", "");
            }
            else
            {
                backupText = "Failed Backup";
                status = 2;
                // On failure, the message is the translated error text followed by the error
                // number in parentheses.
                backupMessage = string.Format("{0} ({1})", StatusMessages.TranslateError(Result.ErrNo), Result.ErrNo.ToString());
            }



            // The template text is copied into a fresh StringBuilder, so the Replace calls below
            // change only this row, never the cached string.
            html.AppendLine(LoadRowTemplate());

            if (status == 0)
            {
                html.Replace("[%STATUSICONSRC%]", "cid:iconSuccess");
            }
            else if (status == 1)
            {
                html.Replace("[%STATUSICONSRC%]", "cid:iconWarning");
            }
            else if (status == 2)
            {
                html.Replace("[%STATUSICONSRC%]", "cid:iconError");
            }

            if (status == 0)
            {
                html.Replace("[%BACKUPSTATUSCOLOUR%]", "#008000");
            }
            else if (status == 1)
            {
                html.Replace("[%BACKUPSTATUSCOLOUR%]", "#008000");
            }
            else if (status == 2)
            {
                html.Replace("[%BACKUPSTATUSCOLOUR%]", "#FF0000");
            }




            // StringBuilder.Replace substitutes every occurrence, so a placeholder may appear more
            // than once in a custom template.
            html.Replace("[%MODULENAME%]", moduleName);
            html.Replace("[%TIMESTAMP%]", timeStampText);
            html.Replace("[%BACKUPSTATUS%]", backupText);
            html.Replace("[%MESSAGE%]", backupMessage);

            // For example, this produces "Today at 14:05: Successful Backup - No changes.", or
            // "Today at 14:05: (Docs) Successful Backup - No changes." when the module name is
            // Docs.
            TextView = string.Format("{0}: {1}{2} - {3}", timeStampText, moduleName == "" ? "" : "(" + moduleName + ") ", backupText, backupMessage);


            return html.ToString();

        }


        /// <summary>
        /// Returns the cached row if one is loaded. Otherwise it reads and caches the master file.
        /// If that file is missing, it writes the built-in row there and returns it without
        /// caching, so the next call reads the new file. On any I/O error it returns the built-in
        /// row.
        /// </summary>
        private static string LoadRowTemplate()
        {

            if (cachedRowTemplate != "")
            {
                return cachedRowTemplate;
            }

            string html = "";

            // The built-in row uses the same placeholders that BuildRowTemplate replaces. A custom
            // RowTemplate.html needs them too, or those values will not appear.
            html = @"

            <tr>
            <td 
                
                    style=""font-family: Arial, Helvetica, sans-serif; font-size: 14px; font-weight: bold; color: #008000;\"" 
                    valign=""middle"" width=""16px"">
                <img alt="""" src=""[%STATUSICONSRC%]"" 
                    style=""width: 16px; height: 16px"" /></td>
                <td 
                    
                    style=\""font-family: Arial, Helvetica, sans-serif; font-size: 12px; color: #000080; font-style: italic;\"" 
                    valign=""middle"" width=""150"">[%MODULENAME%]</td>
            
            <td 
                
                    style=""font-family: Arial, Helvetica, sans-serif; font-size: 12px; color: #000000;"" 
                    valign=""middle"" width=""100"">
                [%TIMESTAMP%]</td>
            
            <td 
                
                    style=""font-family: Arial, Helvetica, sans-serif; font-size: 12px; font-weight: bold; color: [%BACKUPSTATUSCOLOUR%];"" 
                    valign=""middle"" width=""200"">
                &nbsp;[%BACKUPSTATUS%]</td>
            <td 
                
                    style=""font-family: Arial, Helvetica, sans-serif; font-size: 12px; color: #000000"">
                [%MESSAGE%]</td>
        </tr>

        ";

            string marsMasterPath = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), @"MailNotification\Templates\RowTemplate.html");
            try
            {
                if (File.Exists(marsMasterPath))
                {
                    cachedRowTemplate = File.ReadAllText(marsMasterPath);
                    return cachedRowTemplate;
                }
                else
                {
                    if (!Directory.Exists(Path.Combine((XMLMasterFile.GetMasterPath()), @"MailNotification\Templates")))
                    {
                        Directory.CreateDirectory(Path.Combine((XMLMasterFile.GetMasterPath()), @"MailNotification\Templates"));
                    }
                    File.WriteAllText(marsMasterPath, html);
                    return html;
                }
            }
            catch (Exception ex)
            {
                LogProvider.WriteToLog("Cannot LoadRowTemplate.  ERROR:" + ex.Message);
            }
            return html;
        }


        /// <summary>
        /// Follows the same pattern as LoadRowTemplate, but the default is empty. The logo
        /// placeholder is replaced before caching, so the cached text is ready to use as it is.
        /// </summary>
        private static string LoadHeaderTemplate()
        {

            if (cachedHeaderTemplate != "")
            {
                return cachedHeaderTemplate;
            }

            string html = "";

            html = "";


            // When this file is missing, an empty HeaderTemplate.html is written, and later calls
            // read that empty file.
            string marsMasterPath = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), @"MailNotification\Templates\HeaderTemplate.html");
            try
            {
                if (File.Exists(marsMasterPath))
                {
                    cachedHeaderTemplate = File.ReadAllText(marsMasterPath);
                    cachedHeaderTemplate = cachedHeaderTemplate.Replace("[%PRODUCTLOGOSRC%]", "cid:productlogo");
                    return cachedHeaderTemplate;
                }
                else
                {
                    if (!Directory.Exists(Path.Combine((XMLMasterFile.GetMasterPath()), @"MailNotification\Templates")))
                    {
                        Directory.CreateDirectory(Path.Combine((XMLMasterFile.GetMasterPath()), @"MailNotification\Templates"));
                    }
                    File.WriteAllText(marsMasterPath, html);
                    return html;
                }
            }
            catch (Exception ex)
            {
                LogProvider.WriteToLog("Cannot LoadHeaderTemplate.  ERROR:" + ex.Message);
            }
            return html;
        }

        /// <summary>
        /// Follows the same pattern as LoadHeaderTemplate without any substitution. A missing file
        /// leaves an empty FooterTemplate.html in the master path.
        /// </summary>
        private static string LoadFooterTemplate()
        {

            if (cachedFooterTemplate != "")
            {
                return cachedFooterTemplate;
            }

            string html = "";

            html = "";


            string marsMasterPath = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), @"MailNotification\Templates\FooterTemplate.html");
            try
            {
                if (File.Exists(marsMasterPath))
                {
                    cachedFooterTemplate = File.ReadAllText(marsMasterPath);
                    return cachedFooterTemplate;
                }
                else
                {
                    if (!Directory.Exists(Path.Combine((XMLMasterFile.GetMasterPath()), @"MailNotification\Templates")))
                    {
                        Directory.CreateDirectory(Path.Combine((XMLMasterFile.GetMasterPath()), @"MailNotification\Templates"));
                    }
                    File.WriteAllText(marsMasterPath, html);
                    return html;
                }
            }
            catch (Exception ex)
            {
                LogProvider.WriteToLog("Cannot LoadFooterTemplate.  ERROR:" + ex.Message);
            }
            return html;
        }

    }
}
