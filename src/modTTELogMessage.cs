/*
 * Writes diagnostic lines to a text log and document-processing records to the Windows Event Log.
 * TTELogMessage always passes the message to StdLoggingHandler.FileTrace. It then appends a
 * tab-separated line to a PRIMAVERA.TTE.log file if one was found in C:\Temp or beside the
 * executable. That lookup runs once and is cached in static fields shared by all callers.
 * LogDocument assembles a multi-line message from whichever document fields are non-empty and
 * records it as Information or Error, depending on whether an error text was given.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

using Microsoft.VisualBasic;
using UpgradeHelpers.Helpers;
using Primavera.Platform.Helpers;

namespace EVTEVIO
{
    internal static class modTTELogMessage
    {
        internal static void TTELogMessage(string strProject, string strClass, string strFunction, string strMessage)
        {            
            // The whole body is guarded, so a missing folder, locked file or I/O error is traced
            // and ignored instead of reaching the caller.
            try
            {         
                
                StdLoggingHandler.FileTrace(strMessage);
                // The file is opened in append mode and closed again for each message, so nothing
                // stays open between calls.
                if (TTELogEnabled())
                    if (!String.IsNullOrEmpty(m_strAppLogFile))
                        using (StreamWriter streamWriter = new StreamWriter(m_strAppLogFile, true))
                            streamWriter.WriteLine(TTELogFormatMessage(strProject, strClass, strFunction, strMessage));                
            }
            catch (Exception ex)
            {
                StdLoggingHandler.FileTraceIgnoredException(ex);
            }
        }
        /// <summary>
        /// The elapsed field is the milliseconds since the previous formatted line, kept in
        /// m_lngAppLogLastTick. With a stored tick of 1000 and TickCount now 1250, num is 250 and
        /// the stored tick moves to 1250. The first call prints 000000 and only records the tick.
        /// </summary>
        private static string TTELogFormatMessage(string strProject, string strClass, string strFunction, string strMessage)
        {
            int num;
            
            if (m_lngAppLogLastTick != 0)
            {
                num = Environment.TickCount - m_lngAppLogLastTick;
                m_lngAppLogLastTick += num;
            }
            else
            {
                num = 0;
                m_lngAppLogLastTick = Environment.TickCount;
            }            
            // Fields in order: local timestamp, elapsed time padded to six digits, executing
            // assembly file name, project, class, function and message.
            strMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + StringsHelper.Format(num, "000000") + " ms\t" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + "\t" + strProject + "\t" + strClass + "\t" + strFunction + "\t" + strMessage + Environment.NewLine;
                        
            return strMessage;
        }
        /// <summary>
        /// m_intAppLogState caches the lookup: 0 means not searched yet, 1 found, -1 not found.
        /// Once set it is never reset, so a log file created after the first check is ignored until
        /// the process restarts.
        /// </summary>
        private static bool TTELogEnabled()
        {
            bool ret = false;
            try
            {               
                 
                if (m_intAppLogState == 0)
                {
                    m_strAppLogFile = TTEFileSearch("PRIMAVERA.TTE.log");
                    m_intAppLogState = !String.IsNullOrEmpty(m_strAppLogFile) ? 1 : -1;
                }
                ret = m_intAppLogState == 1;
            }
            catch (Exception ex)
            {
                StdLoggingHandler.FileTraceIgnoredException(ex);
            }
            return ret;
        }
        private static string TTEFileSearch(string strFileName)
        {
            string ret = "";
            try
            {             
                // C:\Temp is checked before the executable's folder. If neither holds the file,
                // the result stays an empty string, which TTELogEnabled turns into state -1.
                if (File.Exists("C:\\Temp\\" + strFileName))
                    ret = "C:\\Temp\\" + strFileName;
                else if (File.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\" + strFileName))
                    ret = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + strFileName;
                          

               
            }
            catch (Exception ex)
            {
                StdLoggingHandler.FileTraceIgnoredException(ex);
            }

            return ret;
        }
        public static void LogDocument(string strCommunicationCode, string strCompany, string strCompanyName, string strModule, string strAffiliate, string strDocumentType, string strDocumentSerie, string strDocumentNumber, string strError)
        {
            

            string strLogMessage = "";            
            strLogMessage = BuildLogMessage(strCommunicationCode, strCompany, strCompanyName, strModule, strAffiliate, strDocumentType, strDocumentSerie, strDocumentNumber, strError);
            // Strings.Len returns 0 for null as well as empty, so a null error logs as
            // Information. Both branches use source PRIMAVERA and event id 3001; only the entry
            // type differs.
            if (Strings.Len(strError) <= 0)
            {
                // Inclui a informação no log
                System.Diagnostics.EventLog.WriteEntry("PRIMAVERA", strLogMessage, System.Diagnostics.EventLogEntryType.Information, 3001);
            }
            else
            {
                // Inclui o erro no log
                System.Diagnostics.EventLog.WriteEntry("PRIMAVERA", strLogMessage, System.Diagnostics.EventLogEntryType.Error, 3001);
            }
        }
        /// <summary>
        /// Lines are appended in a fixed order, with the operation header first and the error last.
        /// Each helper adds its line only when its value is non-empty, so absent fields leave no
        /// placeholder.
        /// </summary>
        private static string BuildLogMessage(string strCommunicationCode, string strCompany, string strCompanyName, string strModule, string strAffiliate, string strDocumentType, string strDocumentSerie, string strDocumentNumber, string strError)
        {
            string strLogMessage = "";
            
            strLogMessage = GetOperation();
            GetCommunicationCode(ref strLogMessage, strCommunicationCode);
            GetCompany(ref strLogMessage, strCompany, strCompanyName);
            GetModule(ref strLogMessage, strModule);
            GetAffiliate(ref strLogMessage, strAffiliate);
            GetDocumentType(ref strLogMessage, strDocumentType);
            GetDocumentSerie(ref strLogMessage, strDocumentSerie);
            GetDocumentNumber(ref strLogMessage, strDocumentNumber);
            GetError(ref strLogMessage, strError);

            return strLogMessage;
        }
        private static string GetOperation()
        {
            return "Operação: Transações Eletrónicas v10.0 | Registo" + Environment.NewLine;
        }
        ///Anexa informação da comunicação à informação de log gerada através do Form
        private static void GetCommunicationCode(ref string strLogMessage, string strCommunicationCode)
        {
            if (Strings.Len(strCommunicationCode) > 0)
            {
                strLogMessage += "Comunicação: " + strCommunicationCode + Environment.NewLine;
            }
        }
        ///Anexa informação de empresa à informação de log gerada através do Form 
        private static void GetCompany(ref string strLogMessage, string strCompany, string strCompanyName)
        {
            if (Strings.Len(strCompany) > 0)
            {
                // Only the company code decides whether this line appears; the name follows it
                // after " - " even when empty.
                strLogMessage += "Empresa: " + strCompany + " - " + strCompanyName + Environment.NewLine;
            }
        }
        ///Anexa informação de módulo à informação de log gerada através do Form
        private static void GetModule(ref string strLogMessage, string strModule)
        {
            if (Strings.Len(strModule) > 0)
            {
                strLogMessage += "Módulo: " + strModule + Environment.NewLine;
            }
        }
        ///Anexa informação de filial à informação de log gerada através do Form
        private static void GetAffiliate(ref string strLogMessage, string strAffiliate)
        {
            if (Strings.Len(strAffiliate) > 0)
            {
                strLogMessage += "Filial: " + strAffiliate + Environment.NewLine;
            }
        }
        ///Anexa informação de tipo de documento à informação de log gerada através do Form
        private static void GetDocumentType(ref string strLogMessage, string strDocumentType)
        {
            if (Strings.Len(strDocumentType) > 0)
            {
                strLogMessage += "Tipo Documento: " + strDocumentType + Environment.NewLine;
            }
        }
        ///Anexa informação de série do documento à informação de log gerada através do Form
        private static void GetDocumentSerie(ref string strLogMessage, string strDocumentSerie)
        {
            if (Strings.Len(strDocumentSerie) > 0)
                strLogMessage += "Série: " + strDocumentSerie + Environment.NewLine;
        }
        ///Anexa informação do número do documento à informação de log gerada através do Form
        private static void GetDocumentNumber(ref string strLogMessage, string strDocumentNumber)
        {
            if (Strings.Len(strDocumentNumber) > 0)
            {
                strLogMessage += "Número Documento: " + strDocumentNumber + Environment.NewLine;
            }
        }
        ///Anexa informação de erro à informação de log gerada através do Form quando existe erro no processamento do documento
        private static void GetError(ref string strLogMessage, string strError)
        {
            if (Strings.Len(strError) > 0)
            {
                strLogMessage += "Erro: " + strError + Environment.NewLine;
            }
        }


        #region Variables
        /// <summary>
        /// Path found by TTEFileSearch, or empty when no log file was located.
        /// </summary>
        private static string m_strAppLogFile = "";
        private static int m_intAppLogState = 0;
        /// <summary>
        /// Last TickCount used for the elapsed-time field; 0 means no line has been formatted yet.
        /// </summary>
        private static int m_lngAppLogLastTick = 0;
        #endregion Variables
    }
}
