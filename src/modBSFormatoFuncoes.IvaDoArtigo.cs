/*
 * Aligns an article's VAT code and rate with the entity's fiscal regime, taking replacement codes
 * from the engine's base parameters and rejecting documents whose VAT rate contradicts a
 * zero-rated regime.
 */
using System;
using Primavera.Platform.Exceptions;

namespace EVTEVIO
{
	internal static partial class modBSFormatoFuncoes
	{
		/// <summary>
		/// The caller passes the article's current code and rate by reference; normal, VAT-included
		/// and any unlisted regime value leave both unchanged.
		/// </summary>
		internal static void DaIvaDoArtigoPeloRegimeIva(object MotorLE, int intRegimeIva, ref string strCodIva, ref double dblTaxaIva, double dblTaxaIvaDocumento)
		{
			switch ((TTEConstantes.EnumRegimeFiscal) intRegimeIva)
			{
				case TTEConstantes.EnumRegimeFiscal.NacionalNormal : 
				case TTEConstantes.EnumRegimeFiscal.NacionalIvaIncluido : 
					break;
				case TTEConstantes.EnumRegimeFiscal.NacionalIsentoIva : 
					// Unlike the two regimes below, exemption does not check the document rate.
					strCodIva = Convert.ToString((MotorLE as dynamic).Base.Params.CodigoIvaIsento); 
					dblTaxaIva = 0; 
					break;
				case TTEConstantes.EnumRegimeFiscal.Intracomunitario : 
					// A document rate of 23 raises error 3000 before either reference is
					// overwritten, while 0 or a negative rate passes.
					if (dblTaxaIvaDocumento > 0)
					{
						throw new ExpectedException(3000, "_ConstroiDocumentoORDER", Convert.ToString((MotorLE as dynamic).DSO.Plat.Strings.Formata("A entidade está marcada como Intracomunitária, mas no documento a taxa de IVA é '@1@' em vez de 0.", dblTaxaIvaDocumento)));
					}
					strCodIva = Convert.ToString((MotorLE as dynamic).Base.Params.CodigoIvaIntracom); 
					dblTaxaIva = 0; 
					break;
				case TTEConstantes.EnumRegimeFiscal.Externo : 
					if (dblTaxaIvaDocumento > 0)
					{
						throw new ExpectedException(3000, "_ConstroiDocumentoORDER", Convert.ToString((MotorLE as dynamic).DSO.Plat.Strings.Formata("A entidade está marcada como Externa, mas no documento a Taxa de IVA é '@1@' em vez de 0.", dblTaxaIvaDocumento)));
					}
					strCodIva = Convert.ToString((MotorLE as dynamic).Base.Params.CodigoIvaExterno); 
					dblTaxaIva = 0; 
					break;
			}
		}
	}
}
