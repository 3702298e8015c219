using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Primavera.Platform.Exceptions;
using System;
using System.Xml;
using UpgradeHelpers.Helpers;

namespace EVTEVIO
{
	// *************************************************************************************************
	// 
	// Macro para trocar NomeFormato por nome da macro do formato a converter
	// 
	// *************************************************************************************************
	// Formatos que esta macro sabe tratar
	// *************************************************************************************************
	// 
	// NomeFormato
	// 
	// PO - Encomenda a Fornecedor
	// POC - Alteração da Encomenda a Fornecedor
	// PrCoA - RecadoPagamento
	// 
	// *************************************************************************************************
	// Modo de funcionamento das macros de formatos
	// *************************************************************************************************
	// 
	// Funções de conversão de tipos de documentos:
	// Função 1
	// FuncaoXml2Doc                 : Xml --> PRIMAVERA
	// 
	// Função 2
	// FuncaoDoc2Xml                 : PRIMAVERA --> Xml
	// 
	// 
	// Para documentos que necessitem de objecto Documento Auxiliar de trabalho, deve-se usar a constante
	// mDOCUMENTO_AUXILIAR, por exemplo: mDocumentoAux = mDOCUMENTO_AUXILIAR
	// 
	// Caso se pretenda incluir um novo tipo de formato de documento siga os seguintes passos:
	// 
	// Passo 1-
	// 
	// Alterar a função de comparação "FuncaoXml2Doc" para incluir os nomes dos novos tipos de formatos
	// 
	// 
	// Passo 3- 
	//          Criar uma nova função para alterar o documento B2B no documento Primavera
	// 
	//            O nome da função terá de ter a seguinte formatação:
	//            FormatoXml2Doc_PrCoA   -  Para alterar o conteúdo do Documento (Xml) no Documento Primavera para formato PrCoA
	// 
	//            Exemplo:
	//            Function FormatoXml2Doc_PrCoA(ByRef oXml As Object, ByRef aoDoc As Object) As Boolean
	//                ... definir macro para o formato XML de encomendas
	//
	// Passo 4 -
	//           Criar uma nova função para alterar o documento Primavera em documento B2B
	// 
	//           O nome da função terá de ter a seguinte formatação:
	//           FormatoDoc2Xml_PrCoA   -  Para alterar o conteúdo do Documento Primavera para o documento (Xml) B2B
	// 
	//           Exemplo:
	//           Function FormatoDoc2Xml_PrCoA(ByRef aoDoc As Object, ByRef oXml As Object) As Boolean
	//               ... definir macro para o formato XML de recado de pagamento
	//         
	// 
	// *************************************************************************************************
	// ** Para adicionar formatos novos
	// ** Passo 1 - Actualizar as funções de comparação "FuncaoXml2Doc" e "FuncaoDoc2Xml" para incluir os novos tipos de formatos
	// ** Passo 2 - Voltar a actualizar as funções de comparação para incluir o nome das novas funções implementadas
	// Limitações Técnicas: nomes de funções têm que começar por Formato.....
	// 
	// *************************************************************************************************
	public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
	{
		private ErpBS100.ErpBusinessService m_objErpBSO;
		private dynamic m_objDocumento;
		private BEMapUnidades m_MapUnidades = new BEMapUnidades();
		// Line numbers already taken in the document being built (see DaB2BNumLinhaOrig).
		private Primavera.Platform.Collections.PrimaveraOrderedDictionary m_ColNumLinha = new Primavera.Platform.Collections.PrimaveraOrderedDictionary();

		~BSFormato()
		{
			m_objErpBSO = null;
			m_objDocumento = null;
			m_MapUnidades = null;
		}

		/// <summary>
		/// Module "V" builds a sales document and "C" a purchase document, both with their user
		/// fields initialised; "M" builds a settlement document without that step; any other module
		/// leaves m_objDocumento null.
		/// </summary>
		private void InicializaXml2Doc(string strModulo, string strTipoDocumento)
		{
			m_objDocumento = null;
			if (strModulo == "V")
			{
				m_objDocumento = new VndBE100.VndBEDocumentoVenda();
				modBSFormatoFuncoes.InitCDUs(m_objErpBSO, m_objDocumento, strModulo, strTipoDocumento, true);
			}
			else if (strModulo == "C")
			{
				m_objDocumento = new CmpBE100.CmpBEDocumentoCompra();
				modBSFormatoFuncoes.InitCDUs(m_objErpBSO, m_objDocumento, strModulo, strTipoDocumento, true);
			}
			else
			{
				if (strModulo == "M")
				{
					m_objDocumento = new CctBE100.CctBEDocumentoLiq();
				}
			}
		}

		/// <summary>
		/// Keeps the caller's sales document as the working document for conversion to XML.
		/// </summary>
		private void InicializaDoc2Xml(VndBE100.VndBEDocumentoVenda objDoc)
		{
			m_objDocumento = null;
			m_objDocumento = objDoc;
		}

		/// <summary>
		/// Builds a treasury receipt from a remittance advice (B2B type 385). Every required node
		/// or lookup that is missing raises an ExpectedException with code 3000; the document is
		/// returned unsaved.
		/// </summary>
		public object DaDocumentoTesouraria(string strB2BTipoDoc, string strXmlDoc, string strModulo, string strTipoDoc, string strSerieDoc, string strTipoEntidade, string strEntidade)
		{
			object rDocumento = null;
			TesBE100.TesBEDocumentoTesouraria aDocTsr = null;
			double dblTotal = 0D;
			XmlDocument xmldoc = null;
			XmlNodeList nodelist = null;
			string strQueryBanco = "";
			string tipoPagamento = "";
			StdBE100.StdBELista objListaBanco = null;
			string codBanco = "";
			string codContaTesouraria = "";
			System.DateTime DataMovimento = System.DateTime.FromOADate(0);
			string codeRubrica = "";

			try
			{

				// Only remittance advices are accepted here; any other B2B type is rejected before
				// the XML is parsed.
				if (strB2BTipoDoc != "385")
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14122, "GCP"), strB2BTipoDoc));
				}

				xmldoc = new XmlDocument();
				try
				{
					xmldoc.LoadXml(strXmlDoc);
				}
				catch (Exception ex)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14123, "GCP"));
				}

				aDocTsr = new TesBE100.TesBEDocumentoTesouraria();

				nodelist = xmldoc.SelectNodes("/RemittanceAdvice/RemittanceAdviceSummary/PaymentRequestSummary/TotalSettlementAmount/MonetaryValue/MonetaryAmount");

				if (nodelist.Count == 0)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14124, "GCP"));
				}

				// The amount text passes through DaXmlValor before double.Parse, which uses the
				// current culture, so the parsed total depends on what DaXmlValor returns for that
				// culture.
				dblTotal = double.Parse(modBSFormatoFuncoes.DaXmlValor(nodelist.Item(0).InnerText));

				nodelist = xmldoc.SelectNodes("/RemittanceAdvice/RemittanceAdviceHeader/PaymentCurrency/Currency/CurrencyCoded");

				if (nodelist.Count == 0)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14125, "GCP"));
				}

				aDocTsr.Moeda = nodelist.Item(0).InnerText;



				nodelist = xmldoc.SelectNodes("/RemittanceAdvice/RemittanceAdviceHeader/PaymentInstructions/PaymentMethod/PaymentMeanCodedOther");

				if (nodelist.Count == 0)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14126, "GCP"));
				}


				tipoPagamento = nodelist.Item(0).InnerText;

				// The payment mean code is embedded in a quoted SQL literal, so single quotes are
				// doubled before formatting; the column name is a fixed constant.
				strQueryBanco = m_objErpBSO.DSO.Plat.Strings.Formata("SELECT Movim FROM DocumentosBancos WHERE @1@ = '@2@'", "CDU_TipoPagamentoJM", tipoPagamento.Replace("'", "''")); ;

				objListaBanco = m_objErpBSO.Consulta(strQueryBanco);

				if (objListaBanco == null)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14127, "GCP"));
				}

				if (objListaBanco.NumLinhas() == 0)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14128, "GCP"), tipoPagamento));
				}

				// Exactly one bank document row must match the payment mean code; zero and several
				// matches both fail, so the bank is never chosen arbitrarily.
				if (objListaBanco.NumLinhas() > 1)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14129, "GCP"), tipoPagamento));
				}

				codBanco = m_objErpBSO.DSO.Plat.Utils.FStr(objListaBanco.Valor("Movim"));

				codContaTesouraria = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Tesouraria.TabBancos.DaValorAtributo(codBanco, "CDU_ContaCaixaJM"));

				// Cash account lookup order: bank attribute first, then the customer or "D" third
				// party attribute, then the treasury receipt default; the first non-empty value
				// wins.
				if (Strings.Len(codContaTesouraria) == 0)
				{
					if (strTipoEntidade == "C")
					{
						codContaTesouraria = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Clientes.DaValorAtributo(strEntidade, "CDU_ContaCaixaJM"));
					}
					else
					{
						if (strTipoEntidade == "D")
						{
							codContaTesouraria = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.OutrosTerceiros.DaValorAtributo(strEntidade, "D", "CDU_ContaCaixaJM"));
						}
					}

					if (Strings.Len(codContaTesouraria) == 0)
					{
						codContaTesouraria = m_objErpBSO.Tesouraria.Params.ContaRecebimento;
					}
				}


				// Reached only when the bank, the entity and the treasury parameters all give an
				// empty account.
				if (Strings.Len(codContaTesouraria) == 0)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14131, "GCP"), strEntidade));
				}

				nodelist = xmldoc.SelectNodes("/RemittanceAdvice/RemittanceAdviceHeader/RemittaceAdviceIssueDate");

				if (nodelist.Count == 0)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaDocumentoTesouraria", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14132, "GCP"));
				}

				// The issue date is read as AAAAMMDD_T_HHMMSS_0000; a date in another layout goes
				// through GetDateFromString with that fixed format regardless.
				DataMovimento = modBSFormatoFuncoes.GetDateFromString(nodelist.Item(0).InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);

				aDocTsr.Filial = m_objErpBSO.Base.Filiais.CodigoFilial;
				aDocTsr.Tipodoc = strTipoDoc;
				aDocTsr.TipoEntidade = strTipoEntidade;
				aDocTsr.Entidade = strEntidade;
				aDocTsr.Serie = strSerieDoc;
				aDocTsr.Data = DataMovimento;
				aDocTsr.ModuloOrigem = "M";
				aDocTsr.CambioMAlt = m_objErpBSO.Base.FuncoesGlobais.PreencheCambioMAlternativa(m_objErpBSO.Contexto.MAltCambioCompra);
				aDocTsr.CambioMBase = m_objErpBSO.Base.FuncoesGlobais.PreencheCambioMBase(m_objErpBSO.Contexto.MBaseCambioCompra);

				// Customers and suppliers take the receipt item from their own table; any other
				// entity type is looked up as a third party of that type.
				if (strTipoEntidade == "C")
				{
					codeRubrica = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Clientes.DaValorAtributo(strEntidade, "RubricaRecebimentos"));
				}
				else
				{
					if (strTipoEntidade == "F")
					{
						codeRubrica = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Fornecedores.DaValorAtributo(strEntidade, "RubricaRecebimentos"));
					}
					else
					{
						codeRubrica = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.OutrosTerceiros.DaValorAtributo(strEntidade, strTipoEntidade, "RubricaRecebimentos"));
					}
				}

				m_objErpBSO.Tesouraria.Documentos.AdicionaLinha(aDocTsr, codBanco, codContaTesouraria, aDocTsr.Moeda, dblTotal, strTipoEntidade, strEntidade, codeRubrica, "", false, false);

				// AdicionaLinha appends the new line at the end, so the last item (index NumItens)
				// is the line just added and gets the XML issue date.
				aDocTsr.Linhas.GetEdita(aDocTsr.Linhas.NumItens).DataMovimento = DataMovimento;

				nodelist = xmldoc.SelectNodes("/RemittanceAdvice/RemittanceAdviceHeader/PaymentInstructions/PaymentMethod/PaymentMeanReference/Reference/RefNum");

				if (nodelist.Count > 0)
				{
					// The reference number is optional; an absent or empty RefNum leaves the line
					// number as AdicionaLinha set it.
					if (Strings.Len(nodelist.Item(0).InnerText) > 0)
					{
						aDocTsr.Linhas.GetEdita(aDocTsr.Linhas.NumItens).Numero = nodelist.Item(0).InnerText;
					}
				}

				rDocumento = aDocTsr;
				aDocTsr = null;
				objListaBanco = null;

			}
			catch (Exception excep)
			{
				throw;
			}

			return rDocumento;
		}

		/// <summary>
		/// Returns the order subtype code for encoded purchase orders (402) and order changes
		/// (406); other types return an empty string without touching strXmlDoc.
		/// </summary>
		public string DaSubTipoDocumento(string strB2BTipoDoc, ref string strXmlDoc)
		{
			string rTipoDoc = "";
			XmlDocument xmldoc = null;
			XmlNodeList nodelist = null;
			XmlNode node1 = null;

			try
			{

				rTipoDoc = "";

				if (strB2BTipoDoc != "402" && strB2BTipoDoc != "406")
				{
					return rTipoDoc;
				}

				xmldoc = new XmlDocument();
				xmldoc.LoadXml(strXmlDoc);
				nodelist = xmldoc.GetElementsByTagName("DocumentData");

				// Only the first DocumentData element is used.
				node1 = nodelist.Item(0);
				// The real document is Base64 inside DocumentData; line feeds are stripped before
				// decoding, and strXmlDoc is replaced by the decoded XML, which the caller
				// receives through ref.
				strXmlDoc = Base64Descodifica(Strings.Replace(node1.InnerText, "\n", "", 1, -1, CompareMethod.Binary));

				xmldoc = new XmlDocument();
				try
				{
					xmldoc.LoadXml(strXmlDoc);
				}
				catch (Exception ex)
				{
					throw new Primavera.Platform.Exceptions.ExpectedException(3000, "GcpBSTransB2BXml.DaReferenciaDocumento", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14133, "GCP"));
				}

				// Types 402 and 406 keep the subtype at different paths, one under Order and one
				// under ChangeOrder.
				switch (strB2BTipoDoc)
				{
					case "402":
						nodelist = xmldoc.SelectNodes("/Order/OrderHeader/OrderType/OrderTypeCodedOther");
						break;
					case "406":
						nodelist = xmldoc.SelectNodes("/ChangeOrder/ChangeOrderHeader/OrderHeaderChanges/OrderHeader/OrderType/OrderTypeCodedOther");
						break;
				}

				// nodelist is always set by the switch here, since only 402 and 406 get this far.
				if (nodelist != null)
				{
					if (nodelist.Count == 0)
					{
						throw new Primavera.Platform.Exceptions.ExpectedException(3000, "GcpBSTransB2BXml.DaReferenciaDocumento", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14134, "GCP"));
					}
				}

				rTipoDoc = nodelist.Item(0).InnerText;

				xmldoc = null;
				nodelist = null;
				node1 = null;
			}
			catch (Exception excep)
			{
				throw;
			}

			return rTipoDoc;
		}

		/// <summary>
		/// Write-only; must be set before any other member is called, since every method reads
		/// m_objErpBSO.
		/// </summary>
		public object ErpBSO
		{
			set
			{
				m_objErpBSO = (ErpBS100.ErpBusinessService)value;
			}
		}
	}
}
