/*
 * Maps a document's fiscal space (EspacoFiscal), its VAT regime (RegimeIva) and its series'
 * IvaIncluido attribute to one EnumRegimeFiscal value for VAT calculation. The method reads the
 * series attribute, parses the regime name, picks a result for each of four fiscal-space codes,
 * and finally turns NacionalNormal into NacionalIvaIncluido when the series has VAT included.
 */
using ErpBS100;
using IBasBS100;
using IBasDS100;
using IIntBS100;
using StdBE100;
using StdPlatBS100;
using System;
using System.Windows.Forms;



namespace EVTEVIO
{
    static partial class modBSFormatoFuncoes
    {
        internal static TTEConstantes.EnumRegimeFiscal DaRegimeIvaCalculoBE(ErpBS100.ErpBusinessService Motor, string modulo, dynamic objDoc)
        {
            // NacionalNormal stays the result when EspacoFiscal matches none of the four codes
            // checked below.
            TTEConstantes.EnumRegimeFiscal DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.NacionalNormal;

            // Read by the document type and series within the given module; it is used only in the
            // final step.
            bool blnIvaIncluido = Motor.Base.Series.DaValorAtributo(modulo, objDoc.Tipodoc, objDoc.Serie, "IvaIncluido");
            // The parse ignores case, so "isento" matches Isento; a name that is not a member
            // throws instead of falling back to a default.
            dynamic enRegimeIva = Enum.Parse(typeof(TTEConstantes.EnumRegimesIva), objDoc.RegimeIva, true);

            // FInt turns EspacoFiscal into an int before it is compared with the EnumEspacoFiscal codes.
            if (Motor.DSO.Plat.Utils.FInt(objDoc.EspacoFiscal) == (int)TTEConstantes.EnumEspacoFiscal.NacionalNormal)
            {
                switch (enRegimeIva)
                {
                    case TTEConstantes.EnumRegimesIva.Intracomunitario: // Intracomunitario
                        DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.Intracomunitario;
                        break;
                    case TTEConstantes.EnumRegimesIva.Isento: // Isento
                        DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.NacionalIsentoIva;
                        break;

                    default:
                        DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.NacionalNormal;
                        break;
                }
            }
            else if (Motor.DSO.Plat.Utils.FInt(objDoc.EspacoFiscal) == (int)TTEConstantes.EnumEspacoFiscal.NacionalIsento)
            {
                // Any other regime in this fiscal space keeps the NacionalNormal default.
                if (enRegimeIva == TTEConstantes.EnumRegimesIva.Isento)
                {
                    DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.NacionalIsentoIva;
                }
            }
            else if (Motor.DSO.Plat.Utils.FInt(objDoc.EspacoFiscal) == (int)TTEConstantes.EnumEspacoFiscal.Intracomunitario)
            {
                // Teste se é Isento de IVA ou não ...
                if (enRegimeIva != TTEConstantes.EnumRegimesIva.Isento)
                {
                    // An intra-community fiscal space with any non-exempt regime is calculated as
                    // national.
                    DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.NacionalNormal;
                }
                else
                {
                    // For example, EspacoFiscal Intracomunitario with RegimeIva Isento gives
                    // Intracomunitario.
                    DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.Intracomunitario;
                }
            }
            else if (Motor.DSO.Plat.Utils.FInt(objDoc.EspacoFiscal) == (int)TTEConstantes.EnumEspacoFiscal.Externo)
            {
                // Regimes not listed here, such as Isento, fall to the default and give Externo.
                switch (enRegimeIva)
                {
                    case TTEConstantes.EnumRegimesIva.Normal:
                        DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.NacionalNormal;
                        break;
                    case TTEConstantes.EnumRegimesIva.Intracomunitario:
                        DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.Intracomunitario;
                        break;
                    case TTEConstantes.EnumRegimesIva.TaxFree:
                        DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.MercadoExternoTaxFree;
                        break;

                    default:
                        DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.Externo;
                        break;
                }
            }
            //***Sei o que estou a fazer, mas quando o Cliente não tem NIF e o DOC é de FR, está a acontecer calculos de IVA indevido...
            if (DaRegimeIvaCalculoBE == TTEConstantes.EnumRegimeFiscal.NacionalNormal & blnIvaIncluido == true) { DaRegimeIvaCalculoBE = TTEConstantes.EnumRegimeFiscal.NacionalIvaIncluido; }

            // Because of the step above, the result can be NacionalNormal only when IvaIncluido is
            // false; for example, Externo with Normal and IvaIncluido true returns
            // NacionalIvaIncluido.
            return DaRegimeIvaCalculoBE;
        }
    }
}
