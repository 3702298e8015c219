/*
 * Builds an order-request XML message from the current sales document (m_objDocumento). It loads a
 * header template and a per-line template from the instance's configuration folder under TTE,
 * fills fixed XPath nodes, and appends one filled line copy for each qualifying document line. The
 * reference number comes from the document or, when that is blank, from
 * AtribuiCodigoParaReferencia, which reads the TDU_TTE_LIMITES_CRP counter.
 * ConstroiXMLORDERREQUEST then writes that number back to the document and to the counter. Parties
 * are identified by GLN codes, units are translated through m_MapUnidades, and article data is
 * read through m_objErpBSO.
 */
using System;
using System.Data.Common;
using Microsoft.VisualBasic;
using Primavera.Platform.Exceptions;
using UpgradeHelpers.DB;
using UpgradeHelpers.Helpers;

namespace EVTEVIO
{
	public partial class BSFormato
	{
		/// <summary>
		/// The next order-request number: the last number in TDU_TTE_LIMITES_CRP plus one, or "" when
		/// that passes the table's limit (or the table holds no row). The counter is not written here;
		/// the caller writes it back.
		/// </summary>
		private string AtribuiCodigoParaReferencia()
		{
			// The query has no WHERE clause, so the values used are whatever Valor returns for the
			// list's current row.
			StdBE100.StdBELista objLista = m_objErpBSO.Consulta("SELECT CDU_UltimoNumero, CDU_LimiteMaximo FROM TDU_TTE_LIMITES_CRP");
			if (objLista == null || objLista.NumLinhas() == 0)
			{
				return "";
			}
			// FDbl turns the stored value into a double, which is truncated to long before adding
			// one; for example, a last number of 41 gives 42.
			long lngNumero = (long)m_objErpBSO.DSO.Plat.Utils.FDbl(objLista.Valor("CDU_UltimoNumero")) + 1;
			// Example: with a limit of 50, a last number of 49 gives "50", while a last number of
			// 50 gives 51 > 50 and returns "". The caller reports that empty result as an
			// over-limit error.
			if (lngNumero > m_objErpBSO.DSO.Plat.Utils.FDbl(objLista.Valor("CDU_LimiteMaximo")))
			{
				return "";
			}
			// Invariant culture keeps the digits free of group separators, so the caller's
			// Convert.ToInt64 can parse them back.
			return lngNumero.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Fills objXmlDoc in place from m_objErpBSO and m_objDocumento, and returns true on
		/// success. On any exception it returns false and puts the message in strErros, so callers
		/// must check the result rather than catch. objXmlDoc is reloaded from the template first,
		/// so anything it held before is replaced.
		/// </summary>
		private bool ConstroiXMLORDERREQUEST(System.Xml.XmlDocument objXmlDoc, ref string strErros)
		{

			bool tempConstroiXMLORDERREQUEST = false;
			System.Xml.XmlDocument objXmlComponent = null;
			System.Xml.XmlNodeList objXmlNodeList = null;
			System.Xml.XmlNodeList objXmlNodeList2 = null;
			VndBE100.VndBELinhaDocumentoVenda oLinha = null;
			StdBE100.StdBECampos rsArtigo = null;
			string strReferenciaBase = "";
			string strLocalEntrega = "";
			string strTmp = "";
			string strCliente = "";
			string strUnidade = "";
			string strUnidadeConversao = "";
			string strUnBaseJM = "";
			int lngIteracao = 0;
			bool boolUsaUnidadePrimaria = false;
			DbCommand oCmd = null;
			int lngLinha = 0;
			string strModulo = "";

			try
			{
				// strErros is cleared so that a successful run returns an empty message.
				strErros = "";
				tempConstroiXMLORDERREQUEST = false;
				strTmp = "";
				strLocalEntrega = "";
				strCliente = "";
				strReferenciaBase = "";
				strUnidade = "";
				strUnBaseJM = "";
				strUnidadeConversao = "";
				lngIteracao = 0;
				boolUsaUnidadePrimaria = false;

				// Abre o ficheiro com a estrutura do OrderRequest
				// Ler o conteúdo da pasta de configurações:
				try
				{
					// The path is the instance's configuration directory plus TTE\. Any load
					// failure, such as a missing file or invalid XML, becomes the same localized
					// error.
					objXmlDoc.Load(m_objErpBSO.DSO.Plat.RegistryPrimavera.DaPercursoConfigEx(m_objErpBSO.Contexto.Instancia) + "TTE\\" + "OrderRequestJM.Template.xml");
				}
				catch (System.Exception)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13865, "GCP"));
				}
				// Número da encomenda do comprador
				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestNumber/BuyerOrderRequestNumber");
				// Every node lookup below follows this pattern: if the template lacks the element,
				// the build stops with a localized message; otherwise only the first match is
				// filled.
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13866, "GCP"));
				}
				// An existing document reference is sent as it is, and no counter number is used
				// up.
				if (Strings.Len(Convert.ToString(m_objDocumento.Referencia)) > 0)
				{
					objXmlNodeList.Item(0).InnerText = Convert.ToString(m_objDocumento.Referencia);
				}
				else
				{
					strTmp = AtribuiCodigoParaReferencia();
					if (Strings.Len(strTmp) == 0)
					{
						throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", "O valor da referência é superior ao limite maximo indicado na tabela TDU_TTE_LIMITES_CRP!");
					}
					objXmlNodeList.Item(0).InnerText = strTmp;
					// The new number is saved only when the document already exists by ID. For a
					// document that is not yet stored, the number appears only in the XML and the
					// counter is not advanced, so a later call can hand out the same number again.
					if (m_objErpBSO.Vendas.Documentos.ExisteID(Convert.ToString(m_objDocumento.ID)))
					{
						m_objErpBSO.Vendas.Documentos.ActualizaValorAtributoID(Convert.ToString(m_objDocumento.ID), "Referencia", strTmp);
						oCmd = null;
						oCmd = m_objErpBSO.DSO.BDAPL.CreateCommand();
						DbConnectionHelper.ResetCommandTimeOut(oCmd);
						// The UPDATE has no WHERE clause, so it sets the counter on every row of
						// the table; the value is strTmp parsed back to a long.
						oCmd.CommandText = "UPDATE TDU_TTE_LIMITES_CRP SET CDU_UltimoNumero = " + Convert.ToInt64(strTmp).ToString(System.Globalization.CultureInfo.InvariantCulture);
						// Enlists the command through TransactionManager. These writes run before
						// the remaining checks, so a later failure in this method does not by
						// itself undo them.
						TransactionManager.SetCommandTransaction(oCmd);
						oCmd.ExecuteNonQuery();
						oCmd = null;
					}
				}

				// Validação da Data de Emissão
				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestIssueDate");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13867, "GCP"));
				}
				// The issue date and the reference date below both come from DataDoc, written in
				// the same format.
				objXmlNodeList.Item(0).InnerText = modBSFormatoFuncoes.GetStringFromDate(Convert.ToDateTime(m_objDocumento.DataDoc), modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);

				// Validação da Referência do documento
				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestReferences/OrderReferences/OtherOrderReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefNum");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13866, "GCP"));
				}
				// The document ID, formatted by FormataGUID, is sent as the primary reference
				// number.
				objXmlNodeList.Item(0).InnerText = modBSFormatoFuncoes.FormataGUID(Convert.ToString(m_objDocumento.ID));

				// Validação da data da Referência do documento
				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestReferences/OrderReferences/OtherOrderReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefDate");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13867, "GCP"));
				}
				objXmlNodeList.Item(0).InnerText = modBSFormatoFuncoes.GetStringFromDate(Convert.ToDateTime(m_objDocumento.DataDoc), modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);

				// Validação da moeda
				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestCurrency/Currency/CurrencyCoded");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13912, "GCP"));
				}
				objXmlNodeList.Item(0).InnerText = Convert.ToString(m_objDocumento.Moeda);

				// Validação da data de descarga do documento
				if (m_objDocumento.DataHoraDescarga == DateTime.FromOADate(0))
				{
					// A discharge date equal to DateTime.FromOADate(0), the OLE Automation zero
					// date, counts as unset and is rejected before the template node is checked.
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13875, "GCP"));
				}

				// Data de descarga do documento
				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestDates/OrderDates/RequestedDeliverByDate");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13914, "GCP"));
				}
				objXmlNodeList.Item(0).InnerText = modBSFormatoFuncoes.GetStringFromDate(m_objDocumento.DataHoraDescarga, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);

				// Validação do EAN da entidade
				strTmp = ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Clientes.DaValorAtributo(Convert.ToString(m_objDocumento.Entidade), "CodigoGLN"));
				// The client's CodigoGLN fills the buyer party; if it is empty, the build stops
				// with a message naming the entity.
				if (Strings.Len(strTmp) == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13915, "GCP"), m_objDocumento.Entidade));
				}
				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestParty/BuyerParty/Party/PartyID/Identifier/Ident");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13877, "GCP"));
				}
				objXmlNodeList.Item(0).InnerText = strTmp;
				strTmp = "";

				// Inicio secção para contolar os GLN
				strTmp = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_CodigoLocalizacao"].Valor);
				// The seller GLN is chosen in this order: the document field
				// CDU_CodigoLocalizacao, then the client field CDU_GLNFornecedor if that user
				// field exists, then the company's CodigoGLN. If all three are empty, the error
				// names the company code.
				if (Strings.Len(strTmp) == 0)
				{
					// Edita loads the client record twice here: once for the existence check and
					// again to read the value.
					if (m_objErpBSO.Base.Clientes.Edita(Convert.ToString(m_objDocumento.Entidade)).CamposUtil.Existe("CDU_GLNFornecedor"))
					{
						strTmp = m_objErpBSO.DSO.Plat.Utils.FStr(m_objErpBSO.Base.Clientes.Edita(Convert.ToString(m_objDocumento.Entidade)).CamposUtil["CDU_GLNFornecedor"].Valor);
					}
				}

				if (Strings.Len(strTmp) == 0)
				{
					strTmp = m_objErpBSO.Contexto.CodigoGLN;
				}

				if (Strings.Len(strTmp) == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13878, "GCP"), m_objErpBSO.Contexto.CodEmp));
				}

				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestParty/SellerParty/Party/PartyID/Identifier/Ident");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13879, "GCP"));
				}
				objXmlNodeList.Item(0).InnerText = strTmp;

				// Validação do EAN do local de entrega
				strLocalEntrega = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_CodJMLocalEntrega"].Valor);
				// The ship-to party uses CDU_CodJMLocalEntrega as it is, with no fallback.
				if (Strings.Len(strLocalEntrega) == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13884, "GCP"));
				}

				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestHeader/OrderRequestParty/ShipToParty/Party/PartyID/Identifier/Ident");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13885, "GCP"));
				}
				objXmlNodeList.Item(0).InnerText = strLocalEntrega;

				// Inicializar o nó dos detalhes e a variavél que indica o número da linha
				objXmlNodeList2 = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestDetail/OrderDetail/ListOfItemDetail");
				// ListOfItemDetail is the container that receives each filled line copy.
				if (objXmlNodeList2.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13890, "GCP"));
				}
				// lngIteracao counts only the lines actually emitted, so it serves both as each
				// item's line number and as NumberOfLines at the end.
				lngIteracao = 0;

				// Percorrer as linhas
				for (lngLinha = 1; lngLinha <= Convert.ToDouble(m_objDocumento.Linhas.NumItens); lngLinha++)
				{
					// Carregar a linha do documento
					oLinha = (VndBE100.VndBELinhaDocumentoVenda)m_objDocumento.Linhas.GetEdita(lngLinha);

					// Passar o cabeçalho da linha do item no Xml
					if (Convert.ToString(oLinha.Artigo) != "IEC" && Convert.ToString(oLinha.TipoLinha) != TTEConstantes.LINHA_COMENTARIO && Convert.ToString(oLinha.TipoLinha) != TTEConstantes.LINHA_COMENTARIO_ARTIGO)
					{
						// Lines whose article is "IEC" and both kinds of comment line are skipped
						// entirely. Example: for the lines article, comment, article, IEC, the
						// item numbers are 1 and 2, and NumberOfLines is 2.
						lngIteracao++;
						objXmlComponent = null;
						// A new XmlDocument is made for each line, so no value from one line
						// carries into the next template copy.
						objXmlComponent = new System.Xml.XmlDocument();
						try
						{
							// A fresh copy of the line template is loaded for every line.
							objXmlComponent.Load(m_objErpBSO.DSO.Plat.RegistryPrimavera.DaPercursoConfigEx(m_objErpBSO.Contexto.Instancia) + "TTE\\" + "OrderRequestJM.Line.Template.xml");
						}
						catch (System.Exception)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13891, "GCP"));
						}

						// Número da linha
						objXmlNodeList = objXmlComponent.SelectNodes("/ItemDetail/BaseItemDetail/LineItemNum/BuyerLineItemNum");
						if (objXmlNodeList.Count == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13892, "GCP"));
						}
						objXmlNodeList.Item(0).InnerText = Convert.ToString(lngIteracao).ToString();

						// Ler o código de barras e a unidade base do artigo
						rsArtigo = m_objErpBSO.Base.Artigos.DaValorAtributos(oLinha.Artigo, "CodBarras", "UnidadeBase");
						// A null attribute set means the article could not be read; the message
						// names the article.
						if (rsArtigo == null)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13931, "GCP"), oLinha.Artigo));
						}
						// A null base unit becomes "", which then fails the unit mapping further
						// down.
						strUnidade = ReflectionHelper.GetPrimitiveValue<string>((rsArtigo["UnidadeBase"].Valor)) ?? "";

						// Verificar se a entidade utiliza as referências de artigos do parceiro
						strModulo = "eTrans";
						// strModulo is passed by ref, so it is set to "eTrans" again before each
						// call. When the entity's B2BUtilArtigosParceiro setting is true, the
						// product identifier is the partner's article reference; otherwise it is
						// the article's bar code.
						boolUsaUnidadePrimaria = m_objErpBSO.DSO.Plat.Utils.FBool(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref strModulo, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BUtilArtigosParceiro"));
						if (boolUsaUnidadePrimaria == true)
						{
							strModulo = "eTrans";
							strCliente = m_objErpBSO.DSO.Plat.Utils.FStr(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref strModulo, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BArtigosParceiro"));
							// B2BArtigosParceiro can name another client whose article references
							// are used; a blank value falls back to the entity itself.
							if (!(Strings.Len(strCliente) > 0))
							{
								strCliente = Convert.ToString(m_objDocumento.Entidade);
							}

							// Referência do artigo no cliente
							strReferenciaBase = m_objErpBSO.DSO.Plat.Utils.FStr(m_objErpBSO.Base.ArtigosClientes.DaValorAtributo(oLinha.Artigo, strCliente, "ReferenciaCli"));
							if (!(Strings.Len(strReferenciaBase) > 0))
							{
								// The message depends on whether the reference was looked up under
								// the entity itself or under the configured partner client.
								if (strCliente == Convert.ToString(m_objDocumento.Entidade))
								{
									throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(236, "TTE"), m_objDocumento.Entidade, oLinha.Artigo));
								}
								throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(237, "TTE"), m_objDocumento.Entidade, strCliente, oLinha.Artigo));
							}

							objXmlNodeList = objXmlComponent.SelectNodes("/ItemDetail/BaseItemDetail/ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier");
							if (objXmlNodeList.Count == 0)
							{
								throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", "O elemento associado à Referência de Cliente do artigo não foi encontrado no template das linhas do documento.");
							}
							objXmlNodeList.Item(0).InnerText = strReferenciaBase;
						}
						else
						{
							objXmlNodeList = objXmlComponent.SelectNodes("/ItemDetail/BaseItemDetail/ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier");
							if (objXmlNodeList.Count == 0)
							{
								throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", "O elemento associado à Referência de Cliente do artigo não foi encontrado no template das linhas do documento.");
							}
							// A null bar code is written as an empty element rather than rejected.
							objXmlNodeList.Item(0).InnerText = ReflectionHelper.GetPrimitiveValue<string>((rsArtigo["CodBarras"].Valor)) ?? "";
						}

						// Descrição do artigo
						objXmlNodeList = objXmlComponent.SelectNodes("ItemDetail/BaseItemDetail/ItemIdentifiers/ItemDescription");
						if (objXmlNodeList.Count == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13897, "GCP"));
						}
						objXmlNodeList.Item(0).InnerText = oLinha.Descricao;

						// Quantidades e unidades
						objXmlNodeList = objXmlComponent.SelectNodes("/ItemDetail/BaseItemDetail/TotalQuantity/Quantity/QuantityValue");
						if (objXmlNodeList.Count == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13898, "GCP"));
						}
						// Math.Abs sends the quantity without its sign, so a negative line
						// quantity appears as positive. FormataValor is called with 3 as its
						// precision argument.
						objXmlNodeList.Item(0).InnerText = modBSFormatoFuncoes.FormataValor(Math.Abs(oLinha.Quantidade), 3);
						objXmlNodeList = objXmlComponent.SelectNodes("/ItemDetail/BaseItemDetail/TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded");
						if (objXmlNodeList.Count == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13899, "GCP"));
						}

						// The line's unit is translated to its JM code; a unit with no mapping
						// gives "" and an error naming that unit.
						strUnidadeConversao = m_MapUnidades.DaUnidadeJM(oLinha.Unidade);
						if (Strings.Len(strUnidadeConversao) == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13900, "GCP"), oLinha.Unidade));
						}
						objXmlNodeList.Item(0).InnerText = strUnidadeConversao;
						// Quantidades por embalagem
						objXmlNodeList = objXmlComponent.SelectNodes("ItemDetail/DeliveryDetail/ItemPackagingReference/PackageReference/Quantity/QuantityValue");
						if (objXmlNodeList.Count == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13905, "GCP"));
						}

						// The article's base unit must also map, even when CDU_UnBaseJM later
						// overrides the package unit.
						strUnidadeConversao = m_MapUnidades.DaUnidadeJM(strUnidade);
						if (Strings.Len(strUnidadeConversao) == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13900, "GCP"), strUnidade));
						}

						// Retirar informação da unidade base se o campo está no artigo
						if (m_objErpBSO.Base.Artigos.DaDefCamposUtil().Existe("CDU_UnBaseJM") == true)
						{
							// When articles define the user field CDU_UnBaseJM, its value is a JM
							// unit code that takes precedence over the mapped base unit for the
							// package data.
							strUnBaseJM = ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Artigos.DaValorAtributo(oLinha.Artigo, "CDU_UnBaseJM"));
						}

						if (Strings.Len(strUnBaseJM) > 0)
						{
							strUnidadeConversao = strUnBaseJM;
							// DaUnidadePRI maps the JM code back to the ERP unit. When that unit
							// equals the line's unit, the package quantity is a fixed 1.000.
							if (oLinha.Unidade == m_MapUnidades.DaUnidadePRI(strUnBaseJM))
							{
								objXmlNodeList.Item(0).InnerText = "1.000";
							}
							else
							{
								// A factor needs either an article-specific unit pair or a general
								// conversion between the two units; if neither exists, the message
								// names both units.
								if (m_objErpBSO.Base.ArtigosUnidades.Existe(oLinha.Artigo, oLinha.Unidade, m_MapUnidades.DaUnidadePRI(strUnBaseJM)) == false && m_objErpBSO.Base.UnidadesConversao.Existe(oLinha.Unidade, m_MapUnidades.DaUnidadePRI(strUnBaseJM)) == false)
								{
									throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14354, "GCP"), oLinha.Unidade, m_MapUnidades.DaUnidadePRI(strUnBaseJM)));
								}
								// The factor between the ERP form of the JM base unit and the
								// line's unit becomes the package quantity, formatted with
								// precision 3.
								objXmlNodeList.Item(0).InnerText = modBSFormatoFuncoes.FormataValor(m_objErpBSO.Base.Artigos.DaFactorConversao(oLinha.Artigo, m_MapUnidades.DaUnidadePRI(strUnBaseJM), oLinha.Unidade), 3);
							}
						}
						else
						{
							if (oLinha.Unidade == strUnidade)
							{
								objXmlNodeList.Item(0).InnerText = "1.000";
							}
							else
							{
								// This is the same calculation against the article's UnidadeBase,
								// used when no JM base unit is set.
								objXmlNodeList.Item(0).InnerText = modBSFormatoFuncoes.FormataValor(m_objErpBSO.Base.Artigos.DaFactorConversao(oLinha.Artigo, strUnidade, oLinha.Unidade), 3);
							}
						}

						objXmlNodeList = objXmlComponent.SelectNodes("ItemDetail/DeliveryDetail/ItemPackagingReference/PackageReference/Quantity/UnitOfMeasurement/UOMCoded");
						if (objXmlNodeList.Count == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13906, "GCP"));
						}
						// strUnidadeConversao now holds either the mapped base unit or the
						// CDU_UnBaseJM code, whichever set the package quantity above.
						objXmlNodeList.Item(0).InnerText = strUnidadeConversao;

						objXmlNodeList = objXmlComponent.SelectNodes("/ItemDetail/DeliveryDetail/ItemPackagingReference/PackageReference/PackageIDReference");
						if (objXmlNodeList.Count == 0)
						{
							throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13906, "GCP"));
						}
						// Every line gets the package reference "1".
						objXmlNodeList.Item(0).InnerText = "1";

						// Passar a linha do item no Xml: the line belongs to objXmlComponent, so it is
						// imported into the main document before it is appended
						objXmlNodeList2.Item(0).AppendChild(objXmlDoc.ImportNode(objXmlComponent.DocumentElement, true));
					}
				}

				// Número de linhas
				objXmlNodeList = objXmlDoc.SelectNodes("/OrderRequest/OrderRequestSummary/OrderSummary/NumberOfLines");
				if (objXmlNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_ConstroiXMLORDERREQUEST", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13907, "GCP"));
				}
				// This is the count of emitted lines, not Linhas.NumItens; in the earlier example
				// it is 2.
				objXmlNodeList.Item(0).InnerText = lngIteracao.ToString();

				tempConstroiXMLORDERREQUEST = true;
			}
			catch (Exception excep)
			{
				// Every exception ends here, including template and validation errors, and the
				// partly filled objXmlDoc is left as it is.
				tempConstroiXMLORDERREQUEST = false;
				strErros = excep.Message;
				return tempConstroiXMLORDERREQUEST;
			}
			finally
			{
				// The finally block also runs after the return in the catch block, so these
				// references are released on both paths.
				objXmlNodeList = null;
				objXmlNodeList2 = null;
				oLinha = null;
				objXmlComponent = null;
				rsArtigo = null;

			}
			return tempConstroiXMLORDERREQUEST;
		}
	}
}
