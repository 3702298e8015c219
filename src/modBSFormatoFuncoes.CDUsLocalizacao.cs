/*
 * Fills the blank user-defined fields of a document header or line with their configured defaults,
 * and reports whether the company headquarters is in Portugal. InitCDUs picks the field
 * definitions from the business service by module letter and header-or-line flag, then writes
 * values through late binding, so objAux must expose a CamposUtil collection indexed by field
 * name.
 */
using System;
using System.Data;
using Microsoft.VisualBasic;
using ErpBS100;
using StdBE100;
using StdPlatBS100;
using UpgradeHelpers.Helpers;
#pragma warning disable 0219, 0162
namespace EVTEVIO
{
	internal static partial class modBSFormatoFuncoes
	{
		internal static void InitCDUs(ErpBS100.ErpBusinessService Motor, object objAux, string strModuloDocumento, string strTipoDocumento, bool blnDocumento)
		{
			StdBE100.StdBEDefCamposUtil CDUs = default;
				// True selects the header-level field definitions; false selects the line-level
				// ones from the same module.
				if (blnDocumento)
				{
					switch (strModuloDocumento)
					{
						case "V" :
							CDUs = Motor.Vendas.Documentos.DaDefCamposUtil(); 
							break;
						case "C" : 
							CDUs = Motor.Compras.Documentos.DaDefCamposUtil(); 
							break;
						case "M" : 
							// In module "M", a document type classified as pending receivable
							// takes its definitions from settlements; every other type uses
							// pending items.
							if (DaTipoDocCCModulo(Motor, strModuloDocumento, strTipoDocumento) == EnumTipoDocCCModulo._TipoDocCC_PendentesRv)
							{
								CDUs = Motor.PagamentosRecebimentos.Liquidacoes.DaDefCamposUtil(); 
								break;
							} 
							CDUs = Motor.PagamentosRecebimentos.Pendentes.DaDefCamposUtil(); 
							break;
					}
				}
				else
				{
					switch (strModuloDocumento)
					{
						case "V" :
							CDUs = Motor.Vendas.Documentos.DaDefCamposUtilLinhas(); 
							break;
						case "C" : 
							CDUs = Motor.Compras.Documentos.DaDefCamposUtilLinhas(); 
							break;
						case "M" : 
							if (DaTipoDocCCModulo(Motor, strModuloDocumento, strTipoDocumento) == EnumTipoDocCCModulo._TipoDocCC_PendentesRv)
							{
								CDUs = Motor.PagamentosRecebimentos.Liquidacoes.DaDefCamposUtilLinhas(); 
								break;
							} 
							CDUs = Motor.PagamentosRecebimentos.Pendentes.DaDefCamposUtilLinhas(); 
							break;
					}
				}
				
					foreach (StdBE100.StdBEDefCampoUtil CDU in CDUs)
					{
						if (!Convert.IsDBNull(CDU.ValorDefeito))
						{
							// A field is overwritten only when its value is non-null and converts
							// to an empty string, so "" takes the default while "ABC" or a DBNull
							// value stays unchanged.
							if (!Convert.IsDBNull(((dynamic) objAux).CamposUtil[CDU.Nome].Valor) && (Strings.Len(Convert.ToString(((dynamic) objAux).CamposUtil[CDU.Nome].Valor)) == 0))
							{
								((dynamic) objAux).CamposUtil[CDU.Nome].Valor = ReflectionHelper.GetPrimitiveValue(CDU.ValorDefeito);
							}
						}
					}
		}

		internal static bool LocalizacaoActualPortugal(ErpBS100.ErpBusinessService Motor)
		{
			bool result = false;
			// Any of the continent, Madeira or Azores headquarters locations makes the result
			// true.
			result = result || Motor.Contexto.LocalizacaoSede == StdBE100.StdBETipos.EnumLocalizacaoSede._Continente;
			result = result || Motor.Contexto.LocalizacaoSede == StdBE100.StdBETipos.EnumLocalizacaoSede._Madeira;
			result = result || Motor.Contexto.LocalizacaoSede == StdBE100.StdBETipos.EnumLocalizacaoSede._Açores;
			return result;
		}
	}
}
