/*
 * Helper routines for the B2B exchange that read the sender and recipient mail addresses, pull the
 * reference number out of an incoming EMessage, and check that the required user fields exist.
 * They also load the unit-of-measure mapping, hand out unique line numbers, look up an earlier
 * document by type and reference, and map a B2B document code to an ERP document type. All of them
 * work through the shared m_objErpBSO engine, and two of them keep state in the m_MapUnidades and
 * m_ColNumLinha fields. InicializaUnidades must run before anything reads m_MapUnidades.
 */
using System;
using System.Linq;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using UpgradeHelpers.Helpers;
using Primavera.Platform.Exceptions;
using Primavera.Platform.Collections;
using Primavera.Platform.Helpers;
using StdBE100;
using StdPlatBS100;
using ErpBS100;
using ITTEBS100;
using TTEBE100;

namespace EVTEVIO
{
	public partial class BSFormato : ITTEBSTransB2BXml
	{

		/// <summary>
		/// Reads the configured communications mail address. With SemServidor set, it keeps only
		/// the part before the first '@': for "ana@host", IndexOf gives 3, x is 4 and Substring(0,
		/// 3) gives "ana". An address without '@' gives x = 0 and is returned whole.
		/// </summary>
		private string DaEnderecoDe(bool SemServidor = false)
		{
			string functionReturnValue = "";
			int x = 0;
			functionReturnValue = Convert.ToString(m_objErpBSO.Base.CommunicationsManager.Params.EnderecoMail);

			if (SemServidor)
			{
				x = functionReturnValue.IndexOf('@') + 1;
				if (x > 0)
				{
					functionReturnValue = functionReturnValue.Substring(0, Math.Min(x - 1, functionReturnValue.Length));
				}
			}

			return functionReturnValue;
		}

		/// <summary>
		/// Reads the "B2BEnderecoMail" communication attribute of the entity through
		/// DaValorAtributoComunicacaoEntidade, under the "eTrans" attribute with type "C". FStr
		/// turns the value into a string. The SemServidor trimming works as in DaEnderecoDe.
		/// </summary>
		private string DaEnderecoPara(string TipoEntidade, string Entidade, bool SemServidor = false)
		{
			string functionReturnValue = "";
			int x = 0;
			string atrib = "eTrans";
			functionReturnValue = m_objErpBSO.DSO.Plat.Utils.FStr(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref atrib, "C", Entidade, "B2BEnderecoMail"));

			if (SemServidor)
			{
				x = functionReturnValue.IndexOf('@') + 1;
				if (x > 0)
				{
					functionReturnValue = functionReturnValue.Substring(0, Math.Min(x - 1, functionReturnValue.Length));
				}
			}

			return functionReturnValue;
		}

		/// <summary>
		/// Returns the first RefNum of the business document wrapped in an EMessage. It parses the
		/// envelope, decodes the Base64 text of the first DocumentData element, and parses the
		/// result again.
		/// </summary>
		private string DaReferenciaMensagem(string strEMessage, string strB2BTipoDoc)
		{
			string functionReturnValue = "";
			System.Xml.XmlDocument myXMLDocument = null;
			System.Xml.XmlNodeList myXMLNodeList = null;
			System.Xml.XmlNode myXMLNode = null;
			try
			{
				myXMLDocument = new System.Xml.XmlDocument();
				try
				{
					myXMLDocument.LoadXml(strEMessage);
				}
				catch (Exception)
				{
					throw new ExpectedException(3000, "_DaReferenciaMensagem", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13976, "GCP"));
				}
				// If no DocumentData element exists, myXMLNode is null and the
				// NullReferenceException on the next read is caught below. A missing element
				// therefore reports the same error as bad Base64 or malformed inner XML.
				myXMLNodeList = myXMLDocument.GetElementsByTagName("DocumentData");
				myXMLNode = myXMLNodeList.Item(0);
				try
				{
					myXMLDocument.LoadXml(Base64Descodifica(myXMLNode.InnerText));
				}
				catch (Exception)
				{
					throw new ExpectedException(3000, "_DaReferenciaMensagem", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13977, "GCP"));
				}
				// Each supported code reads from its own root element (Order, ChangeOrder,
				// GoodsReceipt, RemittanceAdvice, SalesReport). Any other code throws, with the
				// code put into the message.
				switch (strB2BTipoDoc)
				{
					case "402":
						myXMLNodeList = myXMLDocument.SelectNodes("/Order/OrderHeader/OrderReferences/OtherOrderReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefNum");
						break;
					case "406":
						myXMLNodeList = myXMLDocument.SelectNodes("/ChangeOrder/ChangeOrderHeader/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefNum");
						break;
					case "405":
						myXMLNodeList = myXMLDocument.SelectNodes("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefNum");
						break;
					case "385":
						myXMLNodeList = myXMLDocument.SelectNodes("/RemittanceAdvice/RemittanceAdviceHeader/ListOfRemittanceAdviceReference/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefNum");
						break;
					case "701":
						myXMLNodeList = myXMLDocument.SelectNodes("/SalesReport/SalesReportHeader/SalesReportReferences/OtherOrderReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefNum");
						break;
					default:
						throw new ExpectedException(3000, "_DaReferenciaMensagem", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13978, "GCP"), new object[] { strB2BTipoDoc }));
				}
				if (myXMLNodeList.Count == 0)
				{
					throw new ExpectedException(3000, "_DaReferenciaMensagem", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13979, "GCP"));
				}
				// When several RefNum nodes match, only the first in document order is used.
				functionReturnValue = myXMLNodeList.Item(0).InnerText;
				myXMLDocument = null;
				myXMLNode = null;
				myXMLNodeList = null;
			}
			catch
			{
				throw;
			}
			return functionReturnValue;
		}

		/// <summary>
		/// The Base64 of a text in ISO-8859-1, the encoding that the EMessage's DocumentData declares.
		/// </summary>
		private string Base64Codifica(string strTexto)
		{
			return Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(strTexto));
		}

		/// <summary>
		/// The text behind an EMessage's Base64 DocumentData, read as ISO-8859-1.
		/// </summary>
		private string Base64Descodifica(string strBase64)
		{
			// Input that is not valid Base64 makes Convert.FromBase64String throw, which callers
			// such as DaReferenciaMensagem turn into their own error.
			return System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(strBase64));
		}

		/// <summary>
		/// Returns true only when every user-defined field the integration writes exists on its
		/// table. The first missing field returns false, so the remaining checks are skipped.
		/// </summary>
		private bool VerificaCDUs(string strB2BTipoDoc)
		{
			bool functionReturnValue = false;
			try
			{
				functionReturnValue = false;
				// Codes 402 and 406 also need four change-tracking fields, checked before the
				// common list.
				if (strB2BTipoDoc == "402" || strB2BTipoDoc == "406")
				{
					if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_NumeroAlteracaoJM"))
					{
						return functionReturnValue;
					}
					if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_OrdemAlteracaoJM"))
					{
						return functionReturnValue;
					}
					if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_DataAlteracaoJM"))
					{
						return functionReturnValue;
					}
					if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtilLinhas().Existe("CDU_GeneralNoteJM"))
					{
						return functionReturnValue;
					}
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_CodJMLocalEntrega"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_NomeEntrega"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_MoradaEntrega"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_CodPostalEntrega"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_LocalCodPostalEntrega"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtilLinhas().Existe("CDU_QuantEmbalagens"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtilLinhas().Existe("CDU_UMQuantEmbalagens"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtilLinhas().Existe("CDU_PesoMedioEmbalagem"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtilLinhas().Existe("CDU_UMPesoMedioEmbalagem"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.TabVendas.DaDefCamposUtil().Existe("CDU_TipoDocumentoJM"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Base.Residuos.DaDefCamposUtil().Existe("CDU_Qualificador"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Base.Unidades.DaDefCamposUtil().Existe("CDU_UnidadeMedidaJM"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_TipoFacturaJM"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.PagamentosRecebimentos.Liquidacoes.DaDefCamposUtil().Existe("CDU_IdTransB2B"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Tesouraria.TabBancos.DaDefCamposUtil().Existe("CDU_TipoPagamentoJM"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Base.Clientes.DaDefCamposUtil().Existe("CDU_ContaCaixaJM"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Base.OutrosTerceiros.DaDefCamposUtil().Existe("CDU_ContaCaixaJM"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtil().Existe("CDU_NumDocDevolucao"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtilLinhas().Existe("CDU_UnidadeAlternativa"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtilLinhas().Existe("CDU_QuantidadeAlternativa"))
				{
					return functionReturnValue;
				}
				if (!m_objErpBSO.Vendas.Documentos.DaDefCamposUtilLinhas().Existe("CDU_FactorConversaoAlternativa"))
				{
					return functionReturnValue;
				}
				return true;
			}
			catch (Exception excep)
			{
				// Errors raised while reading field definitions are rethrown as ExpectedException,
				// with a localized prefix added before the original message.
				throw new ExpectedException(Information.Err().Number, excep.Source, m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13980, "GCP") + excep.Message);
			}
		}

		/// <summary>
		/// Rebuilds m_MapUnidades from the Unidades table, pairing each unit with its
		/// CDU_UnidadeMedidaJM value.
		/// </summary>
		private void InicializaUnidades()
		{
			StdBELista objList = null;
			string strSql = "";
			BEMapUnidade objMapUnidade = null;
			try
			{
				// The field is cleared first, so a failed load leaves m_MapUnidades null instead
				// of holding stale mappings.
				m_MapUnidades = null;
				strSql = "SELECT Unidade, @1@ FROM Unidades";
				// Formata puts the column name in place of @1@, giving "SELECT Unidade,
				// CDU_UnidadeMedidaJM FROM Unidades".
				strSql = m_objErpBSO.DSO.Plat.Strings.Formata(strSql, new object[] { "CDU_UnidadeMedidaJM" });
				objList = m_objErpBSO.Consulta(strSql);
				if (objList == null)
				{
					throw new ExpectedException(3000, "_InicializaUnidades", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13981, "GCP"));
				}
				m_MapUnidades = new BEMapUnidades();
				while (!objList.NoFim())
				{
					objMapUnidade = null;
					objMapUnidade = new BEMapUnidade();
					objMapUnidade.Unidade = m_objErpBSO.DSO.Plat.Utils.FStr(objList.Valor("Unidade"));
					objMapUnidade.UnidadeJM = m_objErpBSO.DSO.Plat.Utils.FStr(objList.Valor("CDU_UnidadeMedidaJM"));
					m_MapUnidades.Insere(objMapUnidade);
					objList.Seguinte();
				}
				objList = null;
				objMapUnidade = null;
			}
			catch (Exception excep)
			{
				throw new ExpectedException(Information.Err().Number, excep.Source, m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13982, "GCP") + excep.Message);
			}
		}

		/// <summary>
		/// Reserves a line number not yet in m_ColNumLinha and returns it. If the number is taken,
		/// it counts upward until a free one is found. With 1 and 2 taken, a request for 1 tries 2,
		/// then 3, and returns 3. Because NumLinha is passed by ref, the caller's variable also
		/// ends up holding the reserved number.
		/// </summary>
		private int DaB2BNumLinhaOrig(ref int NumLinha)
		{
			int functionReturnValue = 0;
			if (!ExisteNumLinhaCol(NumLinha))
			{
				functionReturnValue = NumLinha;
				m_ColNumLinha.Add(NumLinha.ToString(), NumLinha);
			}
			else
			{
				do
				{
					NumLinha++;
				}
				while (ExisteNumLinhaCol(NumLinha));
				functionReturnValue = NumLinha;
				m_ColNumLinha.Add(NumLinha.ToString(), NumLinha);
			}
			return functionReturnValue;
		}

		/// <summary>
		/// Entries are keyed by the decimal text of the number, matching the keys that
		/// DaB2BNumLinhaOrig adds.
		/// </summary>
		private bool ExisteNumLinhaCol(int NumLinha)
		{
			return m_ColNumLinha.Contains(NumLinha.ToString());
		}

		/// <summary>
		/// Finds a document with the given type and reference that is not cancelled and whose state
		/// is not 'R', and writes its ID to strIDDocAnterior. When nothing matches, the variable
		/// keeps the value it came in with.
		/// </summary>
		private void DaDocAnterior(string strTipoDoc, string strReferencia, ref string strIDDocAnterior)
		{
			string strSql = "";
			strSql += "SELECT TOP 1 CD.[ID] ";
			strSql += "FROM [dbo].[CabecDoc] CD ";
			strSql += "INNER JOIN [dbo].[CabecDocStatus] CDS ON CDS.[IDCabecDoc] = CD.[ID] ";
			strSql += "WHERE CD.[TipoDoc] = '@1@' AND CD.[Referencia] = '@2@' AND ";
			strSql += "      CDS.[Anulado] = 0 AND CDS.[Estado] <> 'R'";
			// Single quotes are doubled before the values are put into the quoted SQL literals.
			strSql = m_objErpBSO.DSO.Plat.Strings.Formata(strSql, new object[] { strTipoDoc?.Replace("'", "''"), strReferencia?.Replace("'", "''") });
			StdBELista objListCab = m_objErpBSO.Consulta(strSql);
			if (objListCab != null)
			{
				if (objListCab.NumLinhas() > 0)
				{
					strIDDocAnterior = m_objErpBSO.DSO.Plat.Utils.FStr(objListCab.Valor("ID"));
				}
			}
		}

		/// <summary>
		/// Returns false when any line of the given document has a nonzero QuantTrans, and true
		/// otherwise. It also returns true when the query gives no list.
		/// </summary>
		private bool ValidaTransformacoesDocAnterior(string strIDDocAnterior)
		{
			bool functionReturnValue = false;
			functionReturnValue = true;
			string strSql = "";
			strSql += "SELECT TOP 1 LDS.[IDLinhasDoc] ";
			strSql += "FROM [dbo].[CabecDoc] CD ";
			strSql += "INNER JOIN [dbo].[LinhasDoc] LD ON CD.[ID] = LD.[IDCabecDoc] ";
			strSql += "INNER JOIN [dbo].[LinhasDocStatus] LDS ON LD.[ID] = LDS.[IDLinhasDoc] ";
			strSql += "WHERE CD.[ID] = '@1@' ";
			strSql += "  AND LDS.[QuantTrans] <> 0 ";
			strSql = m_objErpBSO.DSO.Plat.Strings.Formata(strSql, new object[] { strIDDocAnterior?.Replace("'", "''") });
			StdBELista objListTrans = m_objErpBSO.Consulta(strSql);
			if (objListTrans != null)
			{
				if (objListTrans.NumLinhas() > 0)
				{
					functionReturnValue = false;
				}
			}
			return functionReturnValue;
		}

		/// <summary>
		/// Maps a B2B document code to the ERP document type held in the docType attribute of the
		/// format's XMLParametros mapping. An empty format id returns "" without reading anything.
		/// </summary>
		private string DaTipoDocumentoERP(string strIdTransB2BFormato, string strB2BTipoDoc, bool blnEnviar)
		{
			string functionReturnValue = "";
			System.Xml.XmlDocument myXMLDocument = null;
			System.Xml.XmlNodeList myXMLNodeList = null;
			string strXMLMapping = "";
			string strPath = "";
			try
			{
				if (Strings.Len(strIdTransB2BFormato) == 0)
				{
					return functionReturnValue;
				}
				myXMLDocument = new System.Xml.XmlDocument();
				strXMLMapping = ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.TransaccoesElectronicas.TransB2BFormatos.DaValorAtributo(strIdTransB2BFormato, "XMLParametros"));
				try
				{
					myXMLDocument.LoadXml(strXMLMapping);
				}
				catch (Exception)
				{
					throw new ExpectedException(3000, "_DaDadosDocumentoB2B", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13766, "GCP"));
				}
				// When sending, it matches a Sending/document element whose text equals the code.
				// For code 402 the path is "/Mappings/Sending/document[. =402]". Since the code is
				// not quoted, XPath compares the values as numbers.
				if (blnEnviar)
				{
					strPath = m_objErpBSO.DSO.Plat.Strings.Formata("[. =@1@", new object[] { strB2BTipoDoc }) + "]";
					myXMLNodeList = myXMLDocument.SelectNodes("/Mappings/Sending/document" + strPath);
				}
				else
				{
					// When receiving, it matches the Document child of the TransactionType whose
					// cod attribute equals the code, for example
					// "/Mappings/Reception/TransactionType[@cod=402]/Document".
					strPath = m_objErpBSO.DSO.Plat.Strings.Formata("[@cod=@1@", new object[] { strB2BTipoDoc }) + "]/Document";
					myXMLNodeList = myXMLDocument.SelectNodes("/Mappings/Reception/TransactionType" + strPath);
				}
				if (myXMLNodeList.Count > 0)
				{
					functionReturnValue = myXMLNodeList.Item(0).Attributes.GetNamedItem("docType").Value;
					myXMLNodeList = null;
					return functionReturnValue;
				}
				functionReturnValue = "";
				myXMLNodeList = null;
				myXMLDocument = null;
			}
			catch (ExpectedException)
			{
				// Only the mapping-load error is passed on. Any other failure, such as a matched
				// node without a docType attribute, is swallowed and the method returns "".
				throw;
			}
			catch
			{
			}
			return functionReturnValue;
		}
	}
}
