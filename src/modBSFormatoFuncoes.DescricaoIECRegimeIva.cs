/*
 * Provides document-formatting lookups through the ErpBusinessService passed to each method. The
 * first finds an item's description in a third party's language, or the base description when
 * there is none. The second builds SQL that sums one document's rounded IEC totals per IEC type.
 * The third maps the document's fiscal regime, taken from DaRegimeIvaCalculoBE, to a VAT code set
 * in the parameters. The methods share no state and need no call order.
 */
using ErpBS100;
using Microsoft.VisualBasic;
using StdBE100;
using System;
using TTEBE100;
using UpgradeHelpers.Helpers;

namespace EVTEVIO
{

	internal static partial class modBSFormatoFuncoes
	{
		/// <summary>
		/// Returns the item's description in the third party's language, falling back to the item's
		/// base description. Entity type "C" is a customer, "F" a supplier and "O", "R", "D", "I" other
		/// third parties; any other code leaves objTerceiro null and uses the base description.
		/// </summary>
		internal static string DaDescricaoArtigoIdioma(ErpBusinessService Motor, string strTipoEntidade, string strEntidade, string strArtigo)
		{
			string result = null;
			StdBECampos objTerceiro = null;
			try
			{
				// Only the Idioma attribute is read afterwards; UtilizaIdioma, fetched for
				// customers and suppliers, is not consulted.
				switch (strTipoEntidade)
				{
					case "C" : 
                        
						objTerceiro = Motor.Base.Clientes.DaValorAtributos(strEntidade, new string[] {"UtilizaIdioma", "Idioma"});
						break;
					case "F" : 
                        
						objTerceiro = Motor.Base.Fornecedores.DaValorAtributos(strEntidade, new string[] {"UtilizaIdioma", "Idioma"});
						break;
					case "O" : 
                        
						objTerceiro = Motor.Base.OutrosTerceiros.DaValorAtributos(strEntidade, "O", new string[] {"Idioma"});
						break;
					case "R" : 
                        
						objTerceiro = Motor.Base.OutrosTerceiros.DaValorAtributos(strEntidade, "R", new string[] {"Idioma"});
						break;
					case "D" : 
                        
						objTerceiro = Motor.Base.OutrosTerceiros.DaValorAtributos(strEntidade, "D", new string[] {"Idioma"});
						break;
					case "I" : 
                        
						objTerceiro = Motor.Base.OutrosTerceiros.DaValorAtributos(strEntidade, "I", new string[] {"Idioma"});
						break;
				}
				if (objTerceiro != null)
				{
					// Strings.Len returns 0 for both null and empty, so a missing translation for
					// that language falls back to the base description.
					result = Motor.Base.ArtigosIdiomas.DaValorAtributo(strArtigo, ReflectionHelper.GetPrimitiveValue<string>(objTerceiro["Idioma"].Valor), "Descricao");
					if (Strings.Len(ReflectionHelper.GetPrimitiveValue<string>(result)) == 0)
					{						
						result = Motor.Base.Artigos.DaValorAtributo(strArtigo, "Descricao");
					}
				}
				else
				{					
					result = Motor.Base.Artigos.DaValorAtributo(strArtigo, "Descricao");
				}
				objTerceiro = null;
			}
			catch(Exception exc)
			{					
				// Rethrows unchanged, so callers receive the original exception and stack trace.
				throw;
			}
			return result;
		}

		//Carrega um StdBELista com os valores de IEC definidos no documento
		internal static StdBELista DaListaHistorioIEC(ErpBusinessService Motor, string strEntidade, string strFilial, string strTipoDoc, string strSerie, int lngNumDoc, Byte btArredondamento)
		{
			// Formata fills @n@ from the array below by position: @1@ number, @2@ entity, @3@
			// series, @4@ type, @5@ branch, @6@ rounding digits, an order that differs from the
			// parameter list.
			string strSQL = "SELECT IC.TipoIEC, SUM(ROUND(LD.TotalIEC, @6@)) AS TotalIEC " + System.Environment.NewLine + "FROM LinhasDoc LD " + System.Environment.NewLine + "INNER JOIN CabecDoc CD ON CD.Id = LD.IdCabecDoc " + System.Environment.NewLine + "INNER JOIN Artigo A ON LD.Artigo = A.Artigo " + System.Environment.NewLine + "INNER JOIN IECCategorias IC ON IC.Categoria = A.CategoriaIEC " + System.Environment.NewLine + "Where CD.Numdoc = @1@ " + System.Environment.NewLine + "AND CD.Entidade = '@2@' " + System.Environment.NewLine + "AND CD.Serie = '@3@' " + System.Environment.NewLine + "AND CD.TipoDoc = '@4@' " + System.Environment.NewLine + "AND CD.Filial = '@5@' " + System.Environment.NewLine + "GROUP BY IC.TipoIEC";
			// Doubling single quotes keeps each text value inside its quoted literal, e.g. O'Neil
			// becomes O''Neil; the number and rounding byte are unquoted.
			strSQL = Motor.DSO.Plat.Strings.Formata(strSQL, new object[] {lngNumDoc, strEntidade?.Replace("'", "''"), strSerie?.Replace("'", "''"), strTipoDoc?.Replace("'", "''"), strFilial?.Replace("'", "''"), btArredondamento});
			return Motor.Consulta(strSQL);
		}
		internal static string DaRegimeIva(ErpBusinessService Motor, string modulo, dynamic objDoc)
		{
			string result = String.Empty;
			if (objDoc != null)
			{
				// Externo, Intracomunitario and NacionalIsentoIva each map to their own configured
				// code; any other regime, or a null objDoc, returns an empty string.
				switch (DaRegimeIvaCalculoBE(Motor, modulo, objDoc))
					{
						case TTEConstantes.EnumRegimeFiscal.Externo: 
							result = Motor.Base.Params.CodigoIvaExterno; 
							break;
						case TTEConstantes.EnumRegimeFiscal.Intracomunitario: 
							result = Motor.Base.Params.CodigoIvaIntracom; 
							break;
						case TTEConstantes.EnumRegimeFiscal.NacionalIsentoIva: 
							result = Motor.Base.Params.CodigoIvaIsento; 
							break;
					}
			}
			return result;
		}
    }
}
