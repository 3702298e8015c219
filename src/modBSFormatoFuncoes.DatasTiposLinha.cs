/*
 * Moves and formats the load (carga) and unload (descarga) date-times of a document, and
 * classifies line-type codes. It also converts between DateTime values and several fixed-layout
 * strings chosen by enuXMLDateFormat. The document is reached through dynamic, so a missing
 * property fails only at run time with a binder exception. PreencheDatasCargaDescargaXML reads the
 * document's times, fills in defaults and formats one of them through GetStringFromDate.
 * GetStringFromStringDate also uses GetStringFromDate once it has checked and parsed its input.
 */
using BasBE100;
using System;
using System.Linq;
using System.Windows.Forms;
using Primavera.Platform.Collections;
using Primavera.Platform.Exceptions;
using Primavera.Platform.Helpers;
using VndBE100;
using ErpBS100;
using StdBE100;
using CmpBE100;
using StdPlatBS100;



namespace EVTEVIO
{
    internal static partial class modBSFormatoFuncoes
    {

        /// <summary>
        /// Writes both times on the document itself and then on its CargaDescarga sub-object.
        /// </summary>
        internal static void PreencheDatasCargaDescargaDocumento(ErpBS100.ErpBusinessService Motor, object objDocumento, string strModulo, DateTime dtDataHoraCarga, DateTime dtDataHoraDescarga)
        {
            dynamic documento = objDocumento;

            documento.DataHoraCarga = dtDataHoraCarga;
            documento.DataHoraDescarga = dtDataHoraDescarga;

            // Reads back the document's own properties after they are set, so CargaDescarga gets
            // exactly what the document now holds.
            documento.CargaDescarga.DataHoraCarga = documento.DataHoraCarga;
            documento.CargaDescarga.DataHoraDescarga = documento.DataHoraDescarga;
        }

        /// <summary>
        /// Returns the departure (carga) or delivery (descarga) time as a string in enDateFormat.
        /// An enDateType that matches neither case gives "".
        /// </summary>
        internal static string PreencheDatasCargaDescargaXML(ErpBS100.ErpBusinessService Motor, object objDocumento, string strModulo, enuXMLDateFormat enDateFormat, enuXMLDateType enDateType)
        {
            string PreencheDatasCargaDescargaXML = "";
            DateTime dtFDataCarga = DateTime.FromOADate(0);
            DateTime dtFDataDescarga = DateTime.FromOADate(0);
            dynamic documento = objDocumento;

            dtFDataCarga = (DateTime)documento.DataHoraCarga;
            dtFDataDescarga = (DateTime)documento.DataHoraDescarga;

            // FromOADate(0), which is midnight of 1899-12-30, is used as the not-set marker. A
            // missing load time throws ExpectedException with localized resource text 385 instead
            // of producing a string.
            if (dtFDataCarga == DateTime.FromOADate(0))
            {
                throw new ExpectedException(Microsoft.VisualBasic.Information.Err().Number,
                    "PreencheDatasCargaDescargaXML", Motor.DSO.Plat.Localizacao.DaResStringApl(385, "TTE"));
            }

            // A missing unload time falls back to the current local time.
            if (dtFDataDescarga == DateTime.FromOADate(0))
            {
                dtFDataDescarga = DateTime.Now;
            }

            // Keeps delivery from coming before departure. For example, a load time of 10:00 and
            // an unload time of 09:30 on the same day make the unload time 10:00.
            if (dtFDataDescarga < dtFDataCarga)
            {
                dtFDataDescarga = dtFDataCarga;
            }

            switch (enDateType)
            {
                case enuXMLDateType.Delivery: 
                    PreencheDatasCargaDescargaXML = GetStringFromDate(dtFDataDescarga, enDateFormat);
                    break;
                case enuXMLDateType.Departure: 
                    PreencheDatasCargaDescargaXML = GetStringFromDate(dtFDataCarga, enDateFormat);
                    break;
            }


            return PreencheDatasCargaDescargaXML;
        }

        internal static bool TipoLinhaArtigo(string TipoLinha)
        {
            bool TipoLinhaArtigo = false;
            try
            {
                TipoLinhaArtigo = false;
                // True for numeric codes 10 through 29 inclusive, or exactly 91. For example, "15"
                // gives true, "30" gives false and "91" gives true. The non-short-circuit & and |
                // evaluate every conversion.
                return (UpgradeHelpers.Helpers.StringsHelper.ToDoubleSafe(TipoLinha) >= 10 & UpgradeHelpers.Helpers.StringsHelper.ToDoubleSafe(TipoLinha) <= 29) | UpgradeHelpers.Helpers.StringsHelper.ToDoubleSafe(TipoLinha) == 91;
            }
            catch
            {
                TipoLinhaArtigo = false;
                throw;
            }
        }

        internal static bool TipoLinhaComentario(string TipoLinha)
        {
            bool TipoLinhaComentario = false;
            try
            {
                TipoLinhaComentario = false;
                // Only an exact, case-sensitive string match with one of the two constants returns
                // true; any other value returns false.
                switch (TipoLinha)
                {
                    case TTEConstantes.LINHA_COMENTARIO:
                    case TTEConstantes.LINHA_COMENTARIO_ARTIGO:
                        return true;
                    default:
                        return false;
                }
            }
            catch
            {
                TipoLinhaComentario = false;
                throw;
            }
        }

        /// <summary>
        /// Reads year, month, day, hour and minutes from fixed character positions for each format.
        /// Seconds are always set to 0. A format with no case here, such as HH_MM, leaves every
        /// part 0.
        /// </summary>
        internal static DateTime GetDateFromString(string strMyDate, enuXMLDateFormat enDateFormat)
        {
            int intAno = 0;
            int intMes = 0;
            int intDia = 0;
            int intHora = 0;
            int intMinutos = 0;

            switch (enDateFormat)
            {
                case enuXMLDateFormat.AAAA_MM_DD: 
                    // Math.Min only shortens the length for strings that end early. A string
                    // shorter than the start index makes Substring throw
                    // ArgumentOutOfRangeException. double.Parse uses the current culture.
                    intAno = Convert.ToInt32(double.Parse(strMyDate.Substring(0, Math.Min(4, strMyDate.Length))));
                    intMes = Convert.ToInt32(double.Parse(strMyDate.Substring(5, Math.Min(2, strMyDate.Length - 5))));
                    intDia = Convert.ToInt32(double.Parse(strMyDate.Substring(8, Math.Min(2, strMyDate.Length - 8))));
                    intHora = 0;
                    intMinutos = 0;
                    break;
                case enuXMLDateFormat.AAAAMMDDHHMMSS: 
                    intAno = Convert.ToInt32(double.Parse(strMyDate.Substring(0, Math.Min(4, strMyDate.Length))));
                    intMes = Convert.ToInt32(double.Parse(strMyDate.Substring(4, Math.Min(2, strMyDate.Length - 4))));
                    intDia = Convert.ToInt32(double.Parse(strMyDate.Substring(6, Math.Min(2, strMyDate.Length - 6))));
                    intHora = Convert.ToInt32(double.Parse(strMyDate.Substring(8, Math.Min(2, strMyDate.Length - 8))));
                    intMinutos = Convert.ToInt32(double.Parse(strMyDate.Substring(10, Math.Min(2, strMyDate.Length - 10))));
                    break;
                case enuXMLDateFormat.AAAA_MM_DD_T_HH_MM_SS: 
                    intAno = Convert.ToInt32(double.Parse(strMyDate.Substring(0, Math.Min(4, strMyDate.Length))));
                    intMes = Convert.ToInt32(double.Parse(strMyDate.Substring(5, Math.Min(2, strMyDate.Length - 5))));
                    intDia = Convert.ToInt32(double.Parse(strMyDate.Substring(8, Math.Min(2, strMyDate.Length - 8))));
                    intHora = Convert.ToInt32(double.Parse(strMyDate.Substring(11, Math.Min(2, strMyDate.Length - 11))));
                    intMinutos = Convert.ToInt32(double.Parse(strMyDate.Substring(14, Math.Min(2, strMyDate.Length - 14))));
                    break;
                case enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000: 
                    intAno = Convert.ToInt32(double.Parse(strMyDate.Substring(0, Math.Min(4, strMyDate.Length))));
                    intMes = Convert.ToInt32(double.Parse(strMyDate.Substring(4, Math.Min(2, strMyDate.Length - 4))));
                    intDia = Convert.ToInt32(double.Parse(strMyDate.Substring(6, Math.Min(2, strMyDate.Length - 6))));
                    // Position 8 holds the 'T' separator, so the hour starts at 9 and the minutes
                    // start at 12.
                    intHora = Convert.ToInt32(double.Parse(strMyDate.Substring(9, Math.Min(2, strMyDate.Length - 9))));
                    intMinutos = Convert.ToInt32(double.Parse(strMyDate.Substring(12, Math.Min(2, strMyDate.Length - 12))));
                    break;
                case enuXMLDateFormat.AAAAMMDD: 
                    intAno = Convert.ToInt32(double.Parse(strMyDate.Substring(0, Math.Min(4, strMyDate.Length))));
                    intMes = Convert.ToInt32(double.Parse(strMyDate.Substring(4, Math.Min(2, strMyDate.Length - 4))));
                    intDia = Convert.ToInt32(double.Parse(strMyDate.Substring(6, Math.Min(2, strMyDate.Length - 6))));
                    intHora = 0;
                    intMinutos = 0;
                    break;
            }

            // DateSerial builds the date and rolls out-of-range values forward, so month 13
            // becomes January of the next year. That date is turned into text, " h:m:0" is
            // appended, and Convert.ToDateTime parses the text again. The result therefore depends
            // on the current culture reading its own date text.
            return Convert.ToDateTime(UpgradeHelpers.Helpers.DateTimeHelper.ToString(Microsoft.VisualBasic.DateAndTime.DateSerial(intAno, intMes, intDia)) + " " + intHora + ":" + intMinutos + ":0");
        }

        /// <summary>
        /// A format with no case below returns "".
        /// </summary>
        internal static string GetStringFromDate(DateTime dtMyDate, enuXMLDateFormat enDateFormat)
        {
            string GetStringFromDate = "";
            switch (enDateFormat)
            {
                case enuXMLDateFormat.AAAA_MM_DD: 
                    GetStringFromDate = dtMyDate.ToString("yyyy-MM-dd");
                    break;
                case enuXMLDateFormat.AAAAMMDDHHMMSS:
                    GetStringFromDate = dtMyDate.ToString("yyyyMMddHHmmss");
                    break;
                case enuXMLDateFormat.AAAA_MM_DD_T_HH_MM_SS:
                    // The pattern keeps a literal T between the date and the time.
                    GetStringFromDate = UpgradeHelpers.Helpers.StringsHelper.Format(dtMyDate, "yyyy-MM-ddTHH:mm:ss");
                    break;
                case enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000:
                    // The +00:00 suffix is part of the pattern, and dtMyDate is not converted to
                    // UTC first.
                    GetStringFromDate = UpgradeHelpers.Helpers.StringsHelper.Format(dtMyDate, "yyyyMMddTHH:mm:ss+00:00");
                    break;
                case enuXMLDateFormat.HH_MM:
                    // HH_MM is handled only here; GetDateFromString has no matching case for
                    // reading it.
                    GetStringFromDate = dtMyDate.ToString("HH:mm");
                    break;
                case enuXMLDateFormat.AAAAMMDD:
                    GetStringFromDate = dtMyDate.ToString("yyyyMMdd");
                    break;
            }

            return GetStringFromDate;
        }

        /// <summary>
        /// Returns "" for a null or empty string and for any text IsDate rejects; otherwise it
        /// reformats the parsed date.
        /// </summary>
        internal static string GetStringFromStringDate(string strMyDate, enuXMLDateFormat enDateFormat)
        {
            string GetStringFromStringDate = "";
            if (Microsoft.VisualBasic.Strings.Len(strMyDate) == 0)
            {
                GetStringFromStringDate = "";
            }
            else if (!Microsoft.VisualBasic.Information.IsDate(strMyDate))
            {
                GetStringFromStringDate = "";
            }
            else
            {
                // IsDate and DateTime.Parse both read the text under the current culture.
                GetStringFromStringDate = GetStringFromDate(DateTime.Parse(strMyDate), enDateFormat);
            }

            return GetStringFromStringDate;
        }
    }
}
