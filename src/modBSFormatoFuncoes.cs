/*
 * Converts ERP document data to and from the text used in XML exchange. It builds a document
 * identifier, maps special line types between text codes and the platform enum in both directions,
 * and checks whether a series includes VAT. It also gives a document's sign factor and formats
 * numbers and GUIDs. The methods are static and share no state; those that need ERP data read it
 * through the ErpBusinessService passed in. DaXmlValor hands off to FormataSeparadorDecimal, and
 * the three-argument DaFactorNaturezaDoc calls the four-argument one.
 */
using System;
using VndBE100;
using StdBE100;
using BasBE100;
using CmpBE100;
using ErpBS100;
using System.Windows.Forms;
using TesBE100;
using PrimaveraSupportNetSupport.PInvoke.SafeNative;

namespace EVTEVIO
{
    static partial class modBSFormatoFuncoes
    {
        /// <summary>
        /// Builds "Tipodoc Serie/NumDoc" (for example "FA A/12"), prefixed by the branch when
        /// branch licensing is on ("001 FA A/12"). Members are resolved at runtime through dynamic,
        /// so an object lacking any of them fails when the call runs.
        /// </summary>
        internal static string CodificaXmlDocumentoID(ErpBusinessService Motor, dynamic objDocumento)
        {
            string result = String.Empty;
            result = string.Format("{0} {1}/{2}", objDocumento.Tipodoc, objDocumento.Serie, objDocumento.NumDoc);
            if (Motor.Base.Filiais.LicencaDeFilial)
            {
                result = string.Format("{0} {1}", objDocumento.Filial, result);
            }
            // This check runs last, so a non-blank Documento outside "CCT" replaces the whole
            // built string, including the branch prefix.
            if ((objDocumento.AbvtApl != "CCT")
                        && (!(string.IsNullOrWhiteSpace(objDocumento.Documento))))
            {
                result = objDocumento.Documento;
            }
            return result;
        }

        /// <summary>
        /// Compares the input with the decimal text of each enum member's integer value and returns
        /// its exchange code. Portes1 maps to "51" and Portes2 to "50", so the numbers cross over.
        /// Input that matches nothing gives "".
        /// </summary>
        internal static string ConverteTipoLinhaInbound(string TipoLinha)
        {
            string functionReturnValue = "";
            try
            {
                if (TipoLinha == Convert.ToString(((int)(BasBETiposGcp.compTipoLinhaEspecial.compTLEAdiantaCliFor))))
                {
                    return "30";
                }
                else if (TipoLinha == Convert.ToString(((int)(BasBETiposGcp.compTipoLinhaEspecial.compTLEComentario))))
                {
                    return "60";
                }
                else if (TipoLinha == Convert.ToString(((int)(BasBETiposGcp.compTipoLinhaEspecial.compTLEDescontoComercial))))
                {
                    return "40";
                }
                else if (TipoLinha == Convert.ToString(((int)(BasBETiposGcp.compTipoLinhaEspecial.compTLEDiversos))))
                {
                    return "41";
                }
                else if (TipoLinha == Convert.ToString(((int)(BasBETiposGcp.compTipoLinhaEspecial.compTLEPortes1))))
                {
                    return "51";
                }
                else if (TipoLinha == Convert.ToString(((int)(BasBETiposGcp.compTipoLinhaEspecial.compTLEPortes2))))
                {
                    return "50";
                }
                else if (TipoLinha == Convert.ToString(((int)(BasBETiposGcp.compTipoLinhaEspecial.compTLEPortesOutbound))))
                {
                    return "90";
                }
                else
                {
                    // "C" is tested only after every numeric value has failed. It shares "60" with
                    // Comentario, so ConverteTipoLinhaOutbound turns it back into Comentario.
                    if (TipoLinha == "C")
                    {
                        return "60";
                    }
                }
                return functionReturnValue;
            }
            catch
            {
                functionReturnValue = "";
                throw;
            }
        }

        /// <summary>
        /// Only modules "C" and "V" read the series through Motor, and both branches make the same
        /// lookup. Any other module returns false without touching Motor.
        /// </summary>
        internal static bool CheckIvaIncluido(ErpBusinessService Motor, string modulo, string tipoDoc, string serie)
        {
            bool functionReturnValue = false;
            if (modulo == "C")
            {
                functionReturnValue = Motor.Base.Series.Edita(modulo, tipoDoc, serie).IvaIncluido;
            }
            else
            {
                if (modulo == "V")
                {
                    functionReturnValue = Motor.Base.Series.Edita(modulo, tipoDoc, serie).IvaIncluido;
                }
                else
                {
                    functionReturnValue = false;
                }
            }
            return functionReturnValue;
        }



        /// <summary>
        /// Reverses ConverteTipoLinhaInbound. Unknown codes fall to default and give compTLENone,
        /// and so does a null string, because a C# string switch sends null to default.
        /// </summary>
        internal static BasBETiposGcp.compTipoLinhaEspecial ConverteTipoLinhaOutbound(string TipoLinha)
        {
            BasBETiposGcp.compTipoLinhaEspecial functionReturnValue = BasBETiposGcp.compTipoLinhaEspecial.compTLENone;
            try
            {

            switch (TipoLinha)
            {
                case "30":
                {
                    return BasBETiposGcp.compTipoLinhaEspecial.compTLEAdiantaCliFor;
                }
                case "60":
                {
                    return BasBETiposGcp.compTipoLinhaEspecial.compTLEComentario;
                }
                case "40":
                {
                    return BasBETiposGcp.compTipoLinhaEspecial.compTLEDescontoComercial;
                }
                case "41":
                {
                    return BasBETiposGcp.compTipoLinhaEspecial.compTLEDiversos;
                }
                case "51":
                {
                    return BasBETiposGcp.compTipoLinhaEspecial.compTLEPortes1;
                }
                case "50":
                {
                    return BasBETiposGcp.compTipoLinhaEspecial.compTLEPortes2;
                }
                case "90":
                {
                    return BasBETiposGcp.compTipoLinhaEspecial.compTLEPortesOutbound;
                }
                default:
                {
                    return BasBETiposGcp.compTipoLinhaEspecial.compTLENone;
                }
            }
            }
            catch
            {
                functionReturnValue = BasBETiposGcp.compTipoLinhaEspecial.compTLENone;
                throw;
            }
        }


        /// <summary>
        /// Returns +1 or -1 for the document's sign, or 0 if anything throws, since the catch
        /// swallows the error. For modules C, V and N, the type and its PagarReceber flag come from
        /// the module's document table; for M they come from the current-account table's Natureza.
        /// The looked-up type is written back through the ref parameter. Any other module does no
        /// lookup, keeps the passed type and an empty nature, and ends at +1.
        /// </summary>
        internal static int DaFactorNaturezaDoc(ErpBusinessService Motor, string strModulo, string strTipoDoc, ref int intTipoDocumento)
        {
            int functionReturnValue = 0;
            StdBECampos myCampos = null;
            string strNatureza = "";
            try
            {
                // A C or V caller that already has a type between 0 and 2 gets +1 at once, with no
                // table lookup.
                if (((strModulo == "C" || strModulo == "V")) && (intTipoDocumento >= 0 && intTipoDocumento <= 2))
                {
                    return 1;
                    //Recibos e adiantamentos são sempre positivos
                }
                else
                {
                    if ((strModulo == "M"))
                    {
                        myCampos = Motor.PagamentosRecebimentos.TabCCorrentes.DaValorAtributos(strTipoDoc, new string[] { "TipoDocumento", "Natureza" });
                        intTipoDocumento = Motor.DSO.Plat.Utils.FInt(myCampos["TipoDocumento"]);
                        strNatureza = Motor.DSO.Plat.Utils.FStr(myCampos["Natureza"]);

                    }
                    else if ((strModulo == "C"))
                    {
                        myCampos = Motor.Compras.TabCompras.DaValorAtributos(strTipoDoc, new string[] { "TipoDocumento", "PagarReceber" });
                        intTipoDocumento = Motor.DSO.Plat.Utils.FInt(myCampos["TipoDocumento"]);
                        strNatureza = Motor.DSO.Plat.Utils.FStr(myCampos["PagarReceber"]);

                    }
                    else if ((strModulo == "V"))
                    {
                        myCampos = Motor.Vendas.TabVendas.DaValorAtributos(strTipoDoc, new string[] { "TipoDocumento", "PagarReceber" });
                        intTipoDocumento = Motor.DSO.Plat.Utils.FInt(myCampos["TipoDocumento"]);
                        strNatureza = Motor.DSO.Plat.Utils.FStr(myCampos["PagarReceber"]);

                    }
                    else if ((strModulo == "N"))
                    {
                        myCampos = Motor.Internos.TabInternos.DaValorAtributos(strTipoDoc, new string[] { "TipoDocumento", "PagarReceber" });
                        intTipoDocumento = Motor.DSO.Plat.Utils.FInt(myCampos["TipoDocumento"]);
                        strNatureza =Motor.DSO.Plat.Utils.FStr(myCampos["PagarReceber"]);

                    }
                }
                myCampos = null;
                // After a lookup, C and V types of 2 or less still give +1, and so do negative
                // looked-up values.
                if (((strModulo == "C" || strModulo == "V")) && intTipoDocumento <= 2)
                {
                    return functionReturnValue = 1;
                }
                else if ((strModulo == "M") && (!((intTipoDocumento == TTEConstantes.TIPODOCCC_ADIANTAMENTO) || (intTipoDocumento == TTEConstantes.TIPODOCCC_PENDENTE) || (intTipoDocumento == TTEConstantes.TIPODOCCC_VALOREXCESSO))))
                {
                    if ((strNatureza == "D") || (strNatureza == "P"))
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else if ((strNatureza == "D") || (strNatureza == "P"))
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            catch
            {
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Starts the type at -1, which fails the 0..2 shortcut. A C or V document therefore always
        /// has its type looked up.
        /// </summary>
        internal static int DaFactorNaturezaDoc(ErpBusinessService Motor, string strModulo, string strTipoDoc)
        {
            int intTipoDocumento = -1;
            int result = DaFactorNaturezaDoc(Motor, strModulo, strTipoDoc, ref intTipoDocumento);
            return result;
        }

        /// <summary>
        /// Returns exactly what FormataSeparadorDecimal gives for the same input.
        /// </summary>
        internal static string DaXmlValor(string strValor)
        {
            string functionReturnValue = "";
            functionReturnValue = FormataSeparadorDecimal(strValor);
            return functionReturnValue;
        }

        /// <summary>
        /// Removes braces and hyphens. "{0A1B2C3D-...}" becomes the bare 32 hex digits of a
        /// standard GUID. A null argument throws on the first Replace.
        /// </summary>
        internal static string FormataGUID(string GUID)
        {
            string functionReturnValue = "";

            functionReturnValue = GUID.Replace("{", string.Empty).Replace("}", string.Empty).Replace("-", string.Empty);
            return functionReturnValue;
        }

        /// <summary>
        /// Turns both ',' and '.' into the current culture's decimal separator, so grouping is not
        /// kept. Under a culture with ',' as the decimal separator, "1.234,5" becomes "1,234,5".
        /// Under a '.' culture, "12,5" becomes "12.5".
        /// </summary>
        internal static string FormataSeparadorDecimal(string Valor)
        {
            string functionReturnValue = "";
            functionReturnValue = Valor.Replace(",", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            return functionReturnValue;
        }

        /// <summary>
        /// Passes the value and digit count to u2lpri.Arredonda, then formats with "N" and that
        /// many decimals under the current culture. It then strips the group separator and changes
        /// the decimal separator to '.'. Example with a ',' decimal and '.' group culture: 1234.567
        /// with 2 gives "1.234,57", then "1234,57", then "1234.57".
        /// </summary>
        internal static string FormataValor(double Valor, int Arredondamento = 0)
        {
            string functionReturnValue = "";

            functionReturnValue = string.Format("{0:N" + Arredondamento + "}", u2lpri.Arredonda(Valor, (short)Arredondamento)).Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator, string.Empty).Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");

            return functionReturnValue;
        }
    }
}
