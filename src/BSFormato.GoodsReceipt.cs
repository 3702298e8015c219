/*
 * Fills the sales document held in m_objDocumento from a GoodsReceipt XML message, and rejects the
 * message unless the document type is a transport stock document. The header is read first. The
 * buyer order number and issue date are required, while the ship-to identifier, name, street,
 * postal code and city are copied into user fields only when present. Each GoodsReceiptItemDetail
 * then resolves an article code through DaArtigoAssociado. When one is found, a line is added with
 * the received quantity, zero price and discounts, and a unit mapped through m_MapUnidades. Any
 * text left in StrRef after all items aborts the build with an exception.
 */
using System;
using System.Xml;
using Microsoft.VisualBasic;
using ErpBS100;
using Primavera.Platform.Exceptions;
namespace EVTEVIO
{
	public partial class BSFormato
		: ITTEBS100.ITTEBSTransB2BXml
	{
		/// <summary>
		/// m_objDocumento must already carry Tipodoc, TipoEntidade and Entidade, since the type
		/// check and the article lookup read them.
		/// </summary>
		private void ConstroiDocumentoGOODSRECEIPT(XmlDocument objXmlDoc)
		{
			XmlNodeList objXmlNos = null;
			XmlNodeList objXmlListaNos = null;
			XmlNode objXmlNo = null;
			string StrArtigo = "";
			double DblQuantidade = 0;
			string StrUnidade = "";
			string StrRef = "";
			bool BoolExiste = false;
			string StrEntRef = "";
			string StrArtCli = "";
			string StrArtRef = "";
			int NumLinhas = 0;
			int IntDadosTodos = 5;
			// Related data is loaded into the document before any XML is read, and IntDadosTodos
			// is passed by reference.
			m_objErpBSO.Vendas.Documentos.PreencheDadosRelacionados((VndBE100.VndBEDocumentoVenda) (m_objDocumento), ref IntDadosTodos);
			//Documento é de transporte?
			if (UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<double>(m_objErpBSO.Vendas.TabVendas.DaValorAtributo(Convert.ToString(m_objDocumento.Tipodoc), "TipoDocumento")) != (int)TTEConstantes.GCPTipoDocumento.gcpdocStk_Transporte)
			{
				throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoGOODSRECEIPT", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13967, "GCP"));
			}
			//Nº de Encomenda do cliente
			objXmlNos = objXmlDoc.GetElementsByTagName("BuyerOrderNumber");
			// GetElementsByTagName matches the element anywhere in the tree, so if the message
			// repeats it, the first BuyerOrderNumber in document order is used.
			if (objXmlNos.Count == 0)
			{
				throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoGOODSRECEIPT", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13960, "GCP"));
			}
			// The same order number fills both Referencia and Requisicao.
			m_objDocumento.Referencia = objXmlNos.Item(0).InnerText;
			m_objDocumento.Requisicao = objXmlNos.Item(0).InnerText;
			//Data da Encomenda
			objXmlNos = objXmlDoc.GetElementsByTagName("GoodsReceiptIssueDate");
			if (objXmlNos.Count == 0)
			{
				throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoGOODSRECEIPT", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13961, "GCP"));
			}
			m_objDocumento.DataDoc = modBSFormatoFuncoes.GetDateFromString(objXmlNos.Item(0).InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
			// Load and unload dates are both set to the parsed document date.
			modBSFormatoFuncoes.PreencheDatasCargaDescargaDocumento(m_objErpBSO, m_objDocumento, "V", Convert.ToDateTime(m_objDocumento.DataDoc), Convert.ToDateTime(m_objDocumento.DataDoc));
			// Entity and financial discounts on the header are set to zero.
			m_objDocumento.DescEntidade = 0;
			m_objDocumento.DescFinanceiro = 0;
			//Local entrega
			objXmlNos = objXmlDoc.SelectNodes("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptParty/ScheduleParty/ShipToParty/Party/PartyID/Identifier/Ident");
			// These ship-to lookups use absolute paths, so they match only when GoodsReceipt is
			// the root element. A missing node leaves its user field unchanged.
			if (objXmlNos.Count > 0)
			{
				m_objDocumento.CamposUtil["CDU_CodJMLocalEntrega"].Valor = objXmlNos.Item(0).InnerText;
			}
			//Nome local entrega
			objXmlNos = objXmlDoc.SelectNodes("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptParty/ScheduleParty/ShipToParty/Party/NameAddress/Name1");
			if (objXmlNos.Count > 0)
			{
				m_objDocumento.CamposUtil["CDU_NomeEntrega"].Valor = objXmlNos.Item(0).InnerText;
			}
			//Morada entrega
			objXmlNos = objXmlDoc.SelectNodes("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptParty/ScheduleParty/ShipToParty/Party/NameAddress/Street");
			if (objXmlNos.Count > 0)
			{
				m_objDocumento.CamposUtil["CDU_MoradaEntrega"].Valor = objXmlNos.Item(0).InnerText;
			}
			//Cod.Postal
			objXmlNos = objXmlDoc.SelectNodes("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptParty/ScheduleParty/ShipToParty/Party/NameAddress/PostalCode");
			if (objXmlNos.Count > 0)
			{
				m_objDocumento.CamposUtil["CDU_CodPostalEntrega"].Valor = objXmlNos.Item(0).InnerText;
			}
			//Localidade
			objXmlNos = objXmlDoc.SelectNodes("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptParty/ScheduleParty/ShipToParty/Party/NameAddress/City");
			if (objXmlNos.Count > 0)
			{
				m_objDocumento.CamposUtil["CDU_LocalCodPostalEntrega"].Valor = objXmlNos.Item(0).InnerText;
			}
			//Leitura das linhas da encomenda
			NumLinhas = 0;
			objXmlListaNos = objXmlDoc.SelectNodes("/GoodsReceipt/GoodsReceiptDetail/ListOfGoodsReceiptItemDetail/GoodsReceiptItemDetail");
			for (int cont = 0; cont <= objXmlListaNos.Count - 1; cont++)
			{
				// NumLinhas is advanced before the line is added so that it points at the index
				// the new line will take. With 2 lines already present it becomes 3, and
				// GetEdita(3) edits the added line.
				NumLinhas++;
				StrArtigo = "";
				DblQuantidade = 0;
				StrEntRef = "";
				StrArtRef = "";
				StrArtCli = "";
				objXmlNo = objXmlListaNos.Item(cont);
				//Ref. do cliente
				objXmlNos = objXmlNo.SelectNodes("ItemIdentifiers/PartNumbers/BuyerPartNumber/PartNum/PartID");
				if (objXmlNos.Count > 0)
				{
					StrEntRef = objXmlNos.Item(0).InnerText;
				}
				//Ref.proprio
				objXmlNos = objXmlNo.SelectNodes("ItemIdentifiers/PartNumbers/SellerPartNumber/PartNum/PartID");
				if (objXmlNos.Count > 0)
				{
					StrArtRef = objXmlNos.Item(0).InnerText;
				}
				//EAN
				objXmlNos = objXmlNo.SelectNodes("ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier");
				if (objXmlNos.Count > 0)
				{
					StrArtCli = objXmlNos.Item(0).InnerText;
				}
				//Determina Codigo Artigo
				//verificar se o parceiro trabalha as referências deste modo
				string StrModulo = "eTrans";
				// The partner setting is read again for every item, although it depends only on
				// the document's entity.
				BoolExiste = m_objErpBSO.DSO.Plat.Utils.FBool(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref StrModulo, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BUtilArtigosParceiro"));
				// StrRef is passed by reference and never cleared between items, so text written
				// to it for any item survives to the check after the loop.
				StrArtigo = this.DaArtigoAssociado(StrEntRef, ref StrArtRef, ref StrArtCli, BoolExiste, ref StrRef, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade));
				// When no article is resolved, the item is skipped and no line is added.
				if (Strings.Len(StrArtigo) > 0)
				{
					//Leitura da Quantidade
					objXmlNos = objXmlNo.SelectNodes("QuantityReceived/Quantity/QuantityValue");
					// When QuantityValue is absent, the line is added with quantity 0.
					if (objXmlNos.Count > 0)
					{
						// double.Parse uses the current culture's number format.
						DblQuantidade = double.Parse(modBSFormatoFuncoes.DaXmlValor(objXmlNos.Item(0).InnerText));
					}
					string StrErro = "";
					string StrArmazem = "";
					// AdicionaLinha receives the quantity by reference, and the quantity is
					// written again on the line afterwards so that the line holds the value read
					// from the XML.
					m_objErpBSO.Vendas.Documentos.AdicionaLinha((VndBE100.VndBEDocumentoVenda) (m_objDocumento), StrArtigo, ref DblQuantidade, ref StrArmazem, ref StrErro, -1, -1, "", 1, 1, 1);
					m_objDocumento.Linhas.GetEdita(NumLinhas).Quantidade = DblQuantidade;
					m_objDocumento.Linhas.GetEdita(NumLinhas).PrecUnit = 0;
					m_objDocumento.Linhas.GetEdita(NumLinhas).Desconto1 = 0;
					m_objDocumento.Linhas.GetEdita(NumLinhas).Desconto2 = 0;
					m_objDocumento.Linhas.GetEdita(NumLinhas).Desconto3 = 0;
					//Unidade
					objXmlNos = objXmlNo.SelectNodes("QuantityReceived/Quantity/UnitOfMeasurement/UOMCoded");
					// The XML unit code is translated to an ERP unit. An empty translation throws,
					// with the XML code inserted into the message.
					StrUnidade = m_MapUnidades.DaUnidadePRI(objXmlNos.Item(0).InnerText);
					if (Strings.Len(StrUnidade) == 0)
					{
						throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoGOODSRECEIPT", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13966, "GCP"), new object[] { objXmlNos.Item(0).InnerText }));
					}
					m_objDocumento.Linhas.GetEdita(NumLinhas).Unidade = StrUnidade;
					//Descrição do Artigo
					objXmlNos = objXmlNo.SelectNodes("ItemIdentifiers/ItemDescription");
					if (objXmlNos.Count > 0)
					{
						m_objDocumento.Linhas.GetEdita(NumLinhas).Descricao = objXmlNos.Item(0).InnerText;
					}
					// The conversion factor is set to 0, and the line takes the header's
					// TipoOperacao.
					m_objDocumento.Linhas.GetEdita(NumLinhas).FactorConv = 0;
					m_objDocumento.Linhas.GetEdita(NumLinhas).TipoOperacao = m_objDocumento.TipoOperacao;
				}
				// Resynchronizing with the real line count keeps NumLinhas correct when an item
				// was skipped: it drops from 3 back to 2, so the next item again targets index 3.
				NumLinhas = Convert.ToInt32(m_objDocumento.Linhas.NumItens);
			}
			//Verifica se Ocorreram Erros ao Inserir Linhas
			if (Strings.Len(StrRef) > 0)
			{
				throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoGOODSRECEIPT", StrRef);
			}
			//Liberta Objectos
			objXmlNos = null;
			objXmlListaNos = null;
			objXmlNo = null;
		}
	}
}
