/*
 * Maps the headquarters location setting to a two-letter country code, and declares enums that
 * name XML date layouts and date kinds.
 */
using System.Windows.Forms;
using StdBE100;
using Primavera.Platform.Helpers;
using Primavera.Platform.Exceptions;
using Primavera.Platform.Collections;
using Microsoft.VisualBasic;


namespace EVTEVIO
{
	internal static partial class modBSFormatoFuncoes
	{

		internal static string DaAbreviaturaPais(StdBETipos.EnumLocalizacaoSede localizacaoSede)
		{
			string abreviatura = "";

			// The home-country, same-country and EU cases all yield "PT"; each listed non-EU
			// member yields its own ISO 3166 alpha-2 code, e.g. EsForaUEMoz gives "MZ".
			switch(localizacaoSede)
			{
				case StdBETipos.EnumLocalizacaoSede.EsSedeNoPais :
				case StdBETipos.EnumLocalizacaoSede.EsNoMesmoPais :
				case StdBETipos.EnumLocalizacaoSede.EsUE :
					abreviatura  = "PT";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUE :
					abreviatura = "AO";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEMoz :
					abreviatura = "MZ";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUECabVerde :
					abreviatura = "CV";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEGuineBissau :
					abreviatura = "GW";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUESaoTome :
					abreviatura = "ST";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEEspanha :
				    abreviatura = "ES";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEBrasil :
				    abreviatura = "BR";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEFrancha :
				    abreviatura = "FR";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEKenia :
				    abreviatura = "KE";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEEmiratosArabesUnidos :
				    abreviatura = "AE";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEArabiaSaudita :
				    abreviatura = "SA";
				break;
				case StdBETipos.EnumLocalizacaoSede.EsForaUEQatar :
				    abreviatura = "QA";
				break;
					
				default :
				// Any member not listed falls back to its enum name, so the result is then not a
				// two-letter code; a numeric value with no named member yields its digits.
				abreviatura = localizacaoSede.ToString();
				break;
			}
			
			
			return abreviatura;
		}

		/// <summary>
		/// Values are set explicitly, so adding or reordering members leaves the existing numbers
		/// unchanged.
		/// </summary>
		internal enum enuXMLDateFormat
		{
			AAAA_MM_DD = 0,
			AAAAMMDDHHMMSS = 1,
			AAAA_MM_DD_T_HH_MM_SS = 2,
			AAAAMMDD_T_HHMMSS_0000 = 3,
			HH_MM = 4,
			AAAAMMDD = 5
		}
		
		
		internal enum enuXMLDateType
		{
			Departure = 0,
			Delivery = 1
		}

	}





}
