/*
 * Turns an XML invoice into the purchase document held in m_objDocumento, using the ERP services
 * in m_objErpBSO and the unit map in m_MapUnidades. It fills the related defaults first, then
 * reads the header: source reference, issue date, currency and an optional signature. Next it
 * walks each InvoiceItemDetail, resolves the article from the partner references, adds a line and
 * sets its quantity, unit, VAT, source line number and description. Items with no resolved article
 * are skipped. A missing required field throws ExpectedException 3000. Totals are recalculated
 * only after every item has been handled.
 */
using System;
using UpgradeHelpers.DB;
using PrimaveraSupportNetSupport.PInvoke.SafeNative;
using Primavera.Platform.Exceptions;
using System.Xml;
using VBasic = Microsoft.VisualBasic;
using System.Windows.Forms;
using Primavera.Platform.Collections;
using UpgradeHelpers.Helpers;
using ErpBS100;

namespace EVTEVIO
{
	public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
	{
		
		/// <summary>
		/// Changes m_objDocumento in place rather than returning a value, so its entity type and
		/// entity must already be set; both drive the article lookup, the eco-tax check and the
		/// description rules.
		/// </summary>
		private void ConstroiDocumentoFinanceiroCompras(XmlDocument objXmlDoc)
		{
			
			XmlNodeList objXmlNos = null;
			XmlNodeList objXmlNosL = null;
			XmlNode objXmlNoL = null;
			string strReferencia = "";
			double dblQuantidade = 0;
			double dblPreco = 0;
			string strUnidade = "";
			string strErro = "";
			dynamic objTemp = null;
			bool bCodArtRef = false;
			bool bAcrescObj = false;
			string strCodigoArtigo = "";
			string strRef1 = "";
			string strRef2 = "";
			float fItemTaxaIva = 0;
			string strItemCodIva = "";
			float fPrecoAux = 0;
			string strAssinatura = "";
			string strPosAux1 = "";
			string strPosAux2 = "";
			int lLinha = 0;
			
			try
			{
				
				// Passed by reference to each article lookup and checked only once, after the
				// loop, so a message left here stops the document only after all items have been
				// processed.
				strErro = "";
				//Preenche os dados do documento
				this.m_objErpBSO.Compras.Documentos.PreencheDadosRelacionados((CmpBE100.CmpBEDocumentoCompra) m_objDocumento);

				
				//Documento Origem
				objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceNumber/Reference/RefNum");
				if (objXmlNos.Count == 0)
				{
					
					throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13960, "GCP"));
				}
				// Only the first RefNum is used, and it is stored both as the source reference and
				// as the external document number.
				m_objDocumento.RefDocOrig = objXmlNos.Item(0).InnerText;
				m_objDocumento.NumDocExterno = objXmlNos.Item(0).InnerText;
				
				//Data
				objXmlNos = objXmlDoc.GetElementsByTagName("InvoiceIssueDate");
				// GetElementsByTagName matches InvoiceIssueDate at any depth, unlike the absolute
				// paths used elsewhere; the first match wins.
				if (objXmlNos.Count == 0)
				{
					
					throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13961, "GCP"));
				}
				m_objDocumento.DataDoc = modBSFormatoFuncoes.GetDateFromString(objXmlNos.Item(0).InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
				// The load and unload dates both take the document date just parsed.
				modBSFormatoFuncoes.PreencheDatasCargaDescargaDocumento(this.m_objErpBSO, m_objDocumento, "C", Convert.ToDateTime(m_objDocumento.DataDoc), Convert.ToDateTime(m_objDocumento.DataDoc));
				
				
				//Moeda do documento
				objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceCurrency/Currency/CurrencyCoded");
				if (objXmlNos.Count == 0)
				{
					
					throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13962, "GCP"));
				}
				m_objDocumento.Moeda = objXmlNos.Item(0).InnerText;
				
				
				//Descontos por defeito do documento
				m_objDocumento.DescFornecedor = 0;
				// Header discounts are zeroed, and each line's discounts are zeroed further down,
				// so the XML prices are used with no discount.
				m_objDocumento.DescFinanceiro = 0;
				
				
				
				//Verificar se o documento tem que ser assinado
				objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/ListOfStructuredNote/StructuredNote[NoteID='DGCI']/GeneralNote");
				// With no StructuredNote whose NoteID is DGCI, Assinatura, VersaoAssinatura and
				// Certificado keep whatever PreencheDadosRelacionados gave them.
				if (objXmlNos.Count != 0)
				{
					
					//assinatura
					strAssinatura = objXmlNos.Item(0).InnerText;
					m_objDocumento.Assinatura = strAssinatura;
					// VersaoAssinatura becomes "1" whenever a signature is present; the
					// certificate is read only when the signature text contains the phrase below,
					// ignoring case.
					m_objDocumento.VersaoAssinatura = "1";
					
					//Certificado do programa que assinou o documento
					if (!(strAssinatura.IndexOf("Processado por programa certificado", System.StringComparison.CurrentCultureIgnoreCase) < 0))
					{
						
						// One-based position three characters past the first 'º', past "º ", where
						// the certificate number starts.
						strPosAux1 = (strAssinatura.IndexOf('º') + 1 + 2).ToString();
						// Position just before the first "/" found from strPosAux1 on. InStr is
						// one-based and returns 0 when there is no "/", which gives -1.
						strPosAux2 = (VBasic.Strings.InStr(Convert.ToInt32(Double.Parse(strPosAux1)), strAssinatura, "/", VBasic.CompareMethod.Text) - 1).ToString();
						// Takes the text from strPosAux1 up to the "/", or to the end when there is
						// none. Example: with 'º' at index 10 and "/" at one-based position 17,
						// strPosAux1 is 13 and strPosAux2 is 16: "nº 1234/AT" gives "1234".
						m_objDocumento.Certificado = strAssinatura.Substring(Convert.ToInt32(Double.Parse(strPosAux1)) - 1, Double.Parse(strPosAux2) < 0 ? strAssinatura.Length - (Convert.ToInt32(Double.Parse(strPosAux1)) - 1) : Convert.ToInt32(Double.Parse(strPosAux2) - Double.Parse(strPosAux1) + 1));
						
					}
				}
				
				//1 - Artigos
				objXmlNosL = objXmlDoc.SelectNodes("/Invoice/InvoiceDetail/ListOfInvoiceItemDetail/InvoiceItemDetail");
				
				// lLinha is raised before each item and reset to the real line count after it, so
				// a skipped item leaves no gap in the index.
				lLinha = 0;
				for (int i = 0; i <= objXmlNosL.Count - 1; i++)
				{
					
					lLinha++;
					
					// The references are cleared per item so that a missing node does not carry
					// over the previous item's value.
					strReferencia = "";
					strRef1 = "";
					strRef2 = "";
					strCodigoArtigo = "";
					
					objXmlNoL = objXmlNosL.Item(i);
					
					//Guarda o BuyerPartNumber (Código do fornecedor do artigo)
					objXmlNos = objXmlNoL.SelectNodes("InvoiceBaseItemDetail/ItemIdentifiers/PartNumbers/BuyerPartNumber/PartNum/PartID");
					// Each reference is taken from the first match and left empty when the node is
					// absent.
					if (objXmlNos != null)
					{
						if (objXmlNos.Count > 0)
						{
							strRef1 = objXmlNos.Item(0).InnerText;
						}
					}
					//Guarda o BuyerCodedProductItem (Código de barras do artigo)
					objXmlNos = objXmlNoL.SelectNodes("InvoiceBaseItemDetail/ItemIdentifiers/PartNumbers/BuyerPartNumber/ProductIdentifierCoded/ProductIdentifier");
					if (objXmlNos != null)
					{
						if (objXmlNos.Count > 0)
						{
							strRef2 = objXmlNos.Item(0).InnerText;
						}
					}
					//Guarda o SellerPartNumber
					objXmlNos = objXmlNoL.SelectNodes("InvoiceBaseItemDetail/ItemIdentifiers/PartNumbers/SellerPartNumber/PartNum/PartID");
					if (objXmlNos != null)
					{
						if (objXmlNos.Count > 0)
						{
							strReferencia = objXmlNos.Item(0).InnerText;
						}
					}
					
					//Indica se os artigos são identificados pelas referências do parceiro
					string strProcessoSuporte = "eTrans";
					// Read again for every item, but it depends only on the document's entity, so
					// the result is the same on each pass.
					bCodArtRef = this.m_objErpBSO.DSO.Plat.Utils.FBool(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(this.m_objErpBSO, ref strProcessoSuporte, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BUtilArtigosParceiro"));
					//Pesquisa o artigo associado às referências recebidas
					strCodigoArtigo = DaArtigoAssociado(strReferencia, ref strRef1, ref strRef2, bCodArtRef, ref strErro, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade));
					// An item whose article cannot be resolved adds no line; the loop moves on
					// without raising an error here.
					if (VBasic.Strings.Len(strCodigoArtigo) > 0)
					{
						
						//Quantidade
						objXmlNos = objXmlNoL.SelectNodes("InvoiceBaseItemDetail/TotalQuantity/Quantity/QuantityValue");
						// Quantity, unit price and unit are required for each resolved item; a
						// missing node throws ExpectedException 3000 with a localized message.
						if (objXmlNos.Count == 0)
						{
							
							throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13973, "GCP"));
						}
						dblQuantidade = Double.Parse(modBSFormatoFuncoes.DaXmlValor(objXmlNos.Item(0).InnerText));
						
						//Preço Unitario
						objXmlNos = objXmlNoL.SelectNodes("InvoicePricingDetail/ListOfPrice/Price/UnitPrice/UnitPriceValue");
						if (objXmlNos.Count == 0)
						{
							
							throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13974, "GCP"));
						}
						// The price is rounded to 3 decimals here, but after the eco-tax deduction
						// it is rounded to the document's Arredondamento. Example: 10.12345
						// becomes 10.123; with EcoValor 0.5 and Arredondamento 2 it then becomes
						// 9.62.
						dblPreco = u2lpri.Arredonda(Double.Parse(modBSFormatoFuncoes.DaXmlValor(objXmlNos.Item(0).InnerText)), 3);
						
						//Se a entidade do documento a integrar tiver Ecotaxa, tem que se deduzir ao preço o ecovalor
						if (Convert.ToString(m_objDocumento.TipoEntidade) == "C")
						{
							
							objTemp = this.m_objErpBSO.Base.Clientes.Edita(Convert.ToString(m_objDocumento.Entidade));
							
						}
						else
						{
							
							if (Convert.ToString(m_objDocumento.TipoEntidade) == "O")
							{
								
								objTemp = this.m_objErpBSO.Base.OutrosTerceiros.Edita(Convert.ToString(m_objDocumento.Entidade));
								
							}
							else
							{
								
								if (Convert.ToString(m_objDocumento.TipoEntidade) == "F")
								{
									
									objTemp = this.m_objErpBSO.Base.Fornecedores.Edita(Convert.ToString(m_objDocumento.Entidade));
									
								}
							}
						}
						
						// The eco value is deducted only when the entity has the
						// CDU_PrecoComEcoTaxB2B field, that field is true and the article is
						// SujeitoEcotaxa.
						if (Convert.ToBoolean(objTemp.CamposUtil.Existe("CDU_PrecoComEcoTaxB2B")))
						{
							
							if (Convert.ToBoolean(objTemp.CamposUtil["CDU_PrecoComEcoTaxB2B"].Valor))
							{
								
								if (ReflectionHelper.GetPrimitiveValue<bool>(this.m_objErpBSO.Base.Artigos.DaValorAtributo(strCodigoArtigo, "SujeitoEcotaxa")))
								{
									
									dblPreco = u2lpri.Arredonda(dblPreco - ReflectionHelper.GetPrimitiveValue<double>(this.m_objErpBSO.Base.Artigos.DaValorAtributo(strCodigoArtigo, "EcoValor")), (short) m_objDocumento.Arredondamento);
								}
								
							}
							
						}
						
						//Acrescenta a linha do artigo
						string strArmazem = "";
						string strLocalizacao = "";
						// Warehouse and location go in empty. Quantity is passed by reference and
						// set on the line again after InitCDUs, so the line ends up with the XML
						// quantity.
						this.m_objErpBSO.Compras.Documentos.AdicionaLinha((CmpBE100.CmpBEDocumentoCompra) m_objDocumento, strCodigoArtigo, ref dblQuantidade, ref strArmazem, ref strLocalizacao, dblPreco, -1d, "", 1d, 1d, 1d);
						
						// GetEdita(lLinha) targets the line just added, which relies on lLinha
						// matching its position.
						modBSFormatoFuncoes.InitCDUs(this.m_objErpBSO, m_objDocumento.Linhas.GetEdita(lLinha), "C", Convert.ToString(m_objDocumento.Tipodoc), false);
						//Quantidade
						m_objDocumento.Linhas.GetEdita(lLinha).Quantidade = dblQuantidade;
						
						//Unidade
						objXmlNos = objXmlNoL.SelectNodes("InvoiceBaseItemDetail/TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded");
						if (objXmlNos.Count == 0)
						{
							
							throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13975, "GCP"));
						}
						// The XML unit code is mapped to an ERP unit; an empty result throws, with
						// the XML code placed in message 13966.
						strUnidade = Convert.ToString(this.m_MapUnidades.DaUnidadePRI(objXmlNos.Item(0).InnerText));
						if (VBasic.Strings.Len(strUnidade) == 0)
						{
							
							throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13966, "GCP"), objXmlNos.Item(0).InnerText));
						}
						m_objDocumento.Linhas.GetEdita(lLinha).Unidade = strUnidade;
						
						//Descontos
						m_objDocumento.Linhas.GetEdita(lLinha).Desconto1 = 0;
						m_objDocumento.Linhas.GetEdita(lLinha).Desconto2 = 0;
						m_objDocumento.Linhas.GetEdita(lLinha).Desconto3 = 0;
						
						// Reset per line so the previous item's VAT values cannot leak into this
						// one.
						strItemCodIva = "";
						fItemTaxaIva = 0;
						fPrecoAux = 0;
						
						//Pesquisa a Taxa de Iva a aplicar ao documento comparando com a taxa de iva do artigo
						//pesquisar por taxa
						objXmlNos = objXmlNoL.SelectNodes("InvoicePricingDetail/Tax/TaxPercent");
						// A positive rate looks up its VAT code by rate. A zero or negative rate
						// uses the article's own VAT code, and fPrecoAux takes that code's rate,
						// which must equal the XML rate. Example: XML 0 with an article code at 23
						// throws.
						fItemTaxaIva = Single.Parse(modBSFormatoFuncoes.FormataSeparadorDecimal(objXmlNos.Item(0).InnerText));
						if (fItemTaxaIva > 0)
						{
							strItemCodIva = this.m_objErpBSO.Base.Iva.DaIva(fItemTaxaIva);
						}
						else
						{
							
							strItemCodIva = ReflectionHelper.GetPrimitiveValue<string>(this.m_objErpBSO.Base.Artigos.DaValorAtributo(strCodigoArtigo, "Iva"));
							
							fPrecoAux = ReflectionHelper.GetPrimitiveValue<float>(this.m_objErpBSO.Base.Iva.DaValorAtributo(strItemCodIva, "Taxa"));
							//verificação dos valores
							if (!(fPrecoAux == fItemTaxaIva))
							{
								
								// @1@ is replaced with the article code by Formata.
								throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Strings.Formata("O artigo a integrar é isento de Iva. A taxa definida para o artigo '@1@.' é superior a 0%", strCodigoArtigo));
							}
							
						}
						
						//Código de Iva
						m_objDocumento.Linhas.GetEdita(lLinha).CodIva = strItemCodIva;
						
						//Taxa de Iva
						m_objDocumento.Linhas.GetEdita(lLinha).TaxaIva = fItemTaxaIva;
						
						//NumLinha do Doc Origem
						objXmlNos = objXmlNoL.SelectNodes("InvoiceBaseItemDetail/LineItemNum/BuyerLineItemNum");
						// Parsed as double and then converted, so "3" gives 3, and a fractional
						// value is rounded by Convert.ToInt32, which rounds halves to even.
						m_objDocumento.Linhas.GetEdita(lLinha).B2BNumLinhaOrig = Convert.ToInt32(Double.Parse(objXmlNos.Item(0).InnerText));
						
						//Verifica se a descrição do artigo recebida deve ser ignorada
						bAcrescObj = false;
						
						//Documento para cliente
						if (Convert.ToString(m_objDocumento.TipoEntidade) == "C")
						{
							
							// CDU_IgnoraDescArtB2B is read only for entity types C and O, and only
							// if the field is defined; for any other type bAcrescObj stays false
							// and the XML description is used.
							if (this.m_objErpBSO.Base.Clientes.DaDefCamposUtil().Existe("CDU_IgnoraDescArtB2B"))
							{
								
								bAcrescObj = ReflectionHelper.GetPrimitiveValue<bool>(this.m_objErpBSO.Base.Clientes.DaValorAtributo(Convert.ToString(m_objDocumento.Entidade), "CDU_IgnoraDescArtB2B"));
								
							}
							
						}
						else
						{
							
							if (Convert.ToString(m_objDocumento.TipoEntidade) == "O")
							{
								
								if (this.m_objErpBSO.Base.OutrosTerceiros.DaDefCamposUtil().Existe("CDU_IgnoraDescArtB2B"))
								{
									
									// For other third parties the attribute lookup takes both the
									// entity and its type.
									bAcrescObj = ReflectionHelper.GetPrimitiveValue<bool>(this.m_objErpBSO.Base.OutrosTerceiros.DaValorAtributo(Convert.ToString(m_objDocumento.Entidade), Convert.ToString(m_objDocumento.TipoEntidade), "CDU_IgnoraDescArtB2B"));
									
								}
								
							}
						}
						
						if (bAcrescObj)
						{
							
							// When set, the received description is ignored and the article's
							// description in the entity's language is used.
							m_objDocumento.Linhas.GetEdita(lLinha).Descricao = ReflectionHelper.GetPrimitiveValue(modBSFormatoFuncoes.DaDescricaoArtigoIdioma(this.m_objErpBSO, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), strCodigoArtigo));
							
						}
						else
						{
							
							//Descricao
							objXmlNos = objXmlNoL.SelectNodes("InvoiceBaseItemDetail/ItemIdentifiers/ItemDescription");
							// With no ItemDescription in the XML, the article description in the
							// entity's language is used instead.
							if (objXmlNos.Count > 0)
							{
								m_objDocumento.Linhas.GetEdita(lLinha).Descricao = objXmlNos.Item(0).InnerText;
							}
							else
							{
								m_objDocumento.Linhas.GetEdita(lLinha).Descricao = ReflectionHelper.GetPrimitiveValue(modBSFormatoFuncoes.DaDescricaoArtigoIdioma(this.m_objErpBSO, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), strCodigoArtigo));
							}
						}
						
						//valores extra para segunda fase
						objXmlNos = objXmlNoL.SelectNodes("ListOfStructuredNote/StructuredNote[NoteID = 6]/GeneralNote");
						// NoteID = 6 is compared numerically in XPath; only the first GeneralNote
						// is copied to the line's CDU_GeneralNoteJM.
						if (objXmlNos.Count > 0)
						{
							m_objDocumento.Linhas.GetEdita(lLinha).CamposUtil["CDU_GeneralNoteJM"].Valor = objXmlNos.Item(0).InnerText;
							
						}
						
						//------------------------------------------
						//Atribuição dos valores pesquisados
						//------------------------------------------
						m_objDocumento.Linhas.GetEdita(lLinha).FactorConv = 0;
						// The conversion factor is zeroed, and the operation type is copied from
						// the header.
						m_objDocumento.Linhas.GetEdita(lLinha).TipoOperacao = m_objDocumento.TipoOperacao;
						
					}
					
					lLinha = Convert.ToInt32(m_objDocumento.Linhas.NumItens);
				}
				
				//Verifica se erro
				if (VBasic.Strings.Len(strErro) > 0)
				{
					// A lookup message left after the loop stops the document here, before
					// CalculaValoresTotais runs.
					throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", strErro);
				}
				//Recalcular todos os totais e impostos.
				this.m_objErpBSO.Compras.Documentos.CalculaValoresTotais((CmpBE100.CmpBEDocumentoCompra) m_objDocumento);
				
				objXmlNos = null;
				objXmlNosL = null;
				objXmlNoL = null;
				
			}
			catch
			{
				// Rethrows with the stack intact, so ExpectedException codes and messages reach
				// the caller unchanged.
				throw;
			}
		}
	}
}
