/*
 * Turns a remittance advice XML into lines of a settlement document, and finds an ERP item code
 * from a partner's part numbers. ConstroiDocumentoREMITTANCEADVICE first fills the class field
 * m_objDocumento, cast to CctBE100.CctBEDocumentoLiq, with related data, the issue date and the
 * currency. For each detail line it then reads the paid amount, the adjustment total and the
 * references. It resolves the referenced purchase or sales document, checks that the document
 * exists, requires exactly one matching row in Pendentes and adds a settlement line.
 * DaArtigoAssociado chooses its lookup by entity type and flag, and it reports failures by
 * appending text to strErrosInt instead of throwing. Both methods run their queries through
 * m_objErpBSO and pass the values they concatenate into SQL text through EscapaTextoSql.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Primavera.Platform.Exceptions;
using StdBE100;
using UpgradeHelpers.DB.ADO;
using Microsoft.VisualBasic;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {

        /// <summary>
        /// Requires m_objDocumento to be castable to CctBE100.CctBEDocumentoLiq, because it is cast
        /// at the related-data call and again for each added line. It stops with ExpectedException
        /// 3000 at the first missing element or unmatched document. Lines added for earlier details
        /// stay on the document when that happens.
        /// </summary>
        private void ConstroiDocumentoREMITTANCEADVICE(System.Xml.XmlDocument objXmlDoc)
        {
            XmlNodeList objLstNDoc = null;
            XmlNodeList objLstNFDoc = null;
            XmlNodeList objLstNLinDoc = null;
            XmlNode objNode = null;

            string strTipoDoc = "";
            string strSerieDoc = "";
            string strNumDocInt = "";
            string strModulo = "";

            double dblValorDuplicado = 0;

            double dblValorDescontoDuplicado = 0;

            StdBELista objListaTemp = null;

            int intNumPrestacao = 0;
            string strEstado = "";
            int lngNumTrans = 0;
            string strReferenciaPrimaria = "";
            string strReferenciaSuporte = "";
            string[] strArrayTipoDocReferNumero = new string[] { "" };

            try
            {
                // The value is passed by reference, so the call may change it. Nothing reads it
                // afterwards.
                int intEstado = 4; //Liquidar os cheques

                ////Preenche informações de liquidação.
                m_objErpBSO.PagamentosRecebimentos.Liquidacoes.PreencheDadosRelacionados((CctBE100.CctBEDocumentoLiq)m_objDocumento, ref intEstado);

                // The XPath is absolute and case-sensitive, so the incoming element names must
                // match it exactly. Only the first match is used.
                objLstNDoc = objXmlDoc.SelectNodes("/RemittanceAdvice/RemittanceAdviceHeader/RemittaceAdviceIssueDate");
                if (objLstNDoc.Count == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13961, "GCP"));
                }
                else
                {
                    m_objDocumento.DataDoc = modBSFormatoFuncoes.GetDateFromString(objLstNDoc[0].InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
                }
                // A missing currency stops the build before any detail line is processed.
                objLstNDoc = objXmlDoc.SelectNodes("/RemittanceAdvice/RemittanceAdviceHeader/PaymentCurrency/Currency/CurrencyCoded");
                if (objLstNDoc.Count == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13962, "GCP"));
                }
                else
                {
                    m_objDocumento.Moeda = objLstNDoc[0].InnerText;
                }

                ///No aviso de pagamentos não temos o documento nem o código de IVA, é preciso ler os documentos de Venda ou de Compra 
                objLstNLinDoc = objXmlDoc.SelectNodes("/RemittanceAdvice/ListOfRemittanceAdviceDetail/RemittanceAdviceDetail");
                // Each RemittanceAdviceDetail becomes one settlement line. With no details, the
                // document keeps only the header data.
                for (int j = 0; j <= objLstNLinDoc.Count - 1; j++)
                {
                    // These values are reset so that nothing from the previous detail carries
                    // over. strReferenciaSuporte is not reset here, but every iteration either
                    // reassigns it or throws below.
                    dblValorDuplicado = 0;
                    dblValorDescontoDuplicado = 0;
                    strModulo = "";
                    strTipoDoc = "";
                    strSerieDoc = "";
                    strNumDocInt = "";
                    strReferenciaPrimaria = "";
                    strArrayTipoDocReferNumero = new string[] { "" };

                    objNode = objLstNLinDoc[j];
                    
                    // Only the first MonetaryAmount under the detail is used, even when the detail
                    // holds several InvoicingDetail elements. The text goes through DaXmlValor
                    // before double.Parse, which uses the current culture.
                    objLstNFDoc = objNode.SelectNodes("ListOfInvoicingDetail/InvoicingDetail/InvoicingDetailAmountPaid/MonetaryValue/MonetaryAmount");
                    if (objLstNFDoc.Count == 0)
                    {
                        throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(2829, "GCP"));
                    }
                    else
                    {
                        dblValorDuplicado = double.Parse(modBSFormatoFuncoes.DaXmlValor(objLstNFDoc[0].InnerText));
                    }
                    objLstNFDoc = objNode.SelectNodes("ListOfInvoicingDetail/InvoicingDetail/ListOfAdjustments");
                    // Sums the first amount of each ListOfAdjustments. For example, adjustments of
                    // 2.5 and 1.5 give 4.0. If a list has no amount, objLstNDoc[0] is null, and
                    // reading its InnerText throws.
                    for (int z = 0; z <= objLstNFDoc.Count - 1; z++)
                    {
                        objLstNDoc = objLstNFDoc[z].SelectNodes("Adjustment/AdjustmentAmount/MonetaryValue/MonetaryAmount");
                        dblValorDescontoDuplicado = dblValorDescontoDuplicado + double.Parse(modBSFormatoFuncoes.DaXmlValor(objLstNDoc[0].InnerText));
                    }
                    objLstNDoc = objNode.SelectNodes("ListOfInvoicingDetail/InvoicingDetail/InvoicingDetailReference/ReferenceCoded/ReferenceTypeCoded");
                    if (objLstNDoc.Count == 0)
                    {
                        throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", "Não foi possível obter o tipo de documento referenciado.");
                    }
                    else
                    {
                        //Recebe o Tipo de Documento da Referência.
                        strTipoDoc = Strings.Replace(objLstNDoc[0].InnerText, "Number", "", 1, -1, Microsoft.VisualBasic.CompareMethod.Binary); //Retira o termo "Number" do código de documento TED.
                    }

                    objLstNFDoc = objNode.SelectNodes("ListOfInvoicingDetail/InvoicingDetail/InvoicingDetailReference/ReferenceCoded/PrimaryReference/Reference/RefNum");
                    if (objLstNFDoc.Count == 0)
                    {
                        throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14137, "GCP"));
                    }
                    else
                    {
                        strReferenciaPrimaria = objLstNFDoc[0].InnerText;
                    }
                    objLstNFDoc = objNode.SelectNodes("ListOfInvoicingDetail/InvoicingDetail/InvoicingDetailReference/ReferenceCoded/SupportingReference/Reference/RefNum");
                    if (objLstNFDoc.Count == 0)
                    {
                        throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14137, "GCP"));
                    }
                    else
                    {
                        strReferenciaSuporte = objLstNFDoc[0].InnerText;
                    }



                    //Para poder pesquisar documentos que contenham caracteres na série
                    if (strReferenciaPrimaria.IndexOf('/') >= 0)
                    {
                        strArrayTipoDocReferNumero = strReferenciaPrimaria.Split('/');

                        strNumDocInt = strArrayTipoDocReferNumero[1];

                        // The part before '/' must hold exactly two space-separated words, type
                        // and series. Any other count, such as "FA/7" or "FT A B/7", throws
                        // message 14137. strModulo stays empty on this path, so the document is
                        // treated as a sales document below.
                        if (strArrayTipoDocReferNumero[0].Split(new char[] { ' ' }).Length == 2)
                        {
                            strTipoDoc = strArrayTipoDocReferNumero[0].Split(new char[] { ' ' })[0];
                            strSerieDoc = strArrayTipoDocReferNumero[0].Split(new char[] { ' ' })[1];

                            //Se a serieDoc contém os caracteres que definem que pode ter uma série que contenha caracteres, então faz-se split por '.', caso contrário mantém-se a série
                            string[] arrSerieDoc = strSerieDoc.Split('.');

                            // A dotted series is split only when its first segment is one of the
                            // listed document types. Then "FA.B" gives type "FA" and series "B". A
                            // series such as "X.B" stays whole, and "FA.B.C" keeps just "B".
                            if (arrSerieDoc.Length > 1)
                            {
                                List<string> lstModulos = "CC,CM,CS,DC,FC,FO,LD,NE,OR,OU,PF,RA,RE,RP,FA,FS,FT,GR,GT,NC,VD".Split(',').ToList();
                                if (lstModulos.Contains(arrSerieDoc[0]))
                                {
                                    strTipoDoc = arrSerieDoc[0];
                                    strSerieDoc = arrSerieDoc[1];
                                }
                            }
                        }
                        else
                        {
                            throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14137, "GCP"));
                        }
                    }
                    else
                    {
                        //Verifica se os tipos de Documentos que vêm no Aviso de Pagamento correspodem aos modelos que fizemos nas referências associando as séries
                        DaDadosDocumentoParaLinhaRemittanceAdvice(ref strTipoDoc, ref strSerieDoc, ref strNumDocInt, ref strModulo, dblValorDuplicado + dblValorDescontoDuplicado, strReferenciaPrimaria, strReferenciaSuporte);
                    }

                    // Only module "C" is looked up in purchases. Every other value, including an
                    // empty one, is forced to "V" and looked up in sales.
                    // Convert.ToInt32(double.Parse(...)) turns "15" into 15 and rounds "15.6" to
                    // 16, while non-numeric text throws a FormatException.
                    if (strModulo == "C")
                    {
                        if (!m_objErpBSO.Compras.Documentos.Existe(m_objErpBSO.Base.Filiais.CodigoFilial, strTipoDoc, strSerieDoc, Convert.ToInt32(double.Parse(strNumDocInt))))
                        {
                            throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14139, "GCP"),
                            null, strTipoDoc, m_objErpBSO.Base.Filiais.CodigoFilial, strSerieDoc, strNumDocInt));
                        }

                        // In purchases the number is matched against NumDocInt, but in sales it is
                        // matched against NumDoc. The escaped values fill the @1@ to @4@ markers
                        // in order.
                        objListaTemp = m_objErpBSO.Consulta(m_objErpBSO.DSO.Plat.Strings.Formata("SELECT NumPrestacao, Estado, NumTransferencia FROM Pendentes WHERE Modulo='@1@' AND TipoDoc='@2@' AND Serie='@3@' AND NumDocInt='@4@'", EscapaTextoSql(strModulo), EscapaTextoSql(strTipoDoc), EscapaTextoSql(strSerieDoc), EscapaTextoSql(strNumDocInt)));
                    }
                    else
                    {
                        strModulo = "V";
                        if (!m_objErpBSO.Vendas.Documentos.Existe(m_objErpBSO.Base.Filiais.CodigoFilial, strTipoDoc, strSerieDoc, Convert.ToInt32(double.Parse(strNumDocInt))))
                        {
                            throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14139, "GCP"),
                            null, strTipoDoc, m_objErpBSO.Base.Filiais.CodigoFilial, strSerieDoc, strNumDocInt));
                        }

                        objListaTemp = m_objErpBSO.Consulta(m_objErpBSO.DSO.Plat.Strings.Formata("SELECT NumPrestacao, Estado, NumTransferencia FROM Pendentes WHERE Modulo='@1@' AND TipoDoc='@2@' AND Serie='@3@' AND NumDoc='@4@'", EscapaTextoSql(strModulo), EscapaTextoSql(strTipoDoc), EscapaTextoSql(strSerieDoc), EscapaTextoSql(strNumDocInt)));
                    }

                    // The document must match exactly one row in Pendentes. A null result, no rows
                    // and several rows each throw their own message (14140, 14141, 14142), so a
                    // line never has to choose between installments.
                    if (objListaTemp == null)
                    {
                        throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14140, "GCP"),
                                                  strTipoDoc, m_objErpBSO.Base.Filiais.CodigoFilial, strSerieDoc, strNumDocInt));
                    }
                    if (objListaTemp.NumLinhas() == 0)
                    {
                        throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14141, "GCP"),
                                          strTipoDoc, m_objErpBSO.Base.Filiais.CodigoFilial, strSerieDoc, strNumDocInt));
                    }
                    if (objListaTemp.NumLinhas() > 1)
                    {
                        throw new ExpectedException(3000, "_ConstroiDocumentoREMITTANCEADVICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14142, "GCP"),
                                                  strTipoDoc, m_objErpBSO.Base.Filiais.CodigoFilial, strSerieDoc, strNumDocInt));
                    }

                    // The installment, state and transfer number come from the single row and go
                    // straight into the line below.
                    intNumPrestacao = (m_objErpBSO.DSO.Plat.Utils.FInt(objListaTemp.Valor("NumPrestacao")));
                    strEstado = (m_objErpBSO.DSO.Plat.Utils.FStr(objListaTemp.Valor("Estado")));
                    lngNumTrans = (m_objErpBSO.DSO.Plat.Utils.FInt(objListaTemp.Valor("NumTransferencia")));

                    // Both amounts are passed by reference, so AdicionaLinha may change them. They
                    // are reset at the start of the next detail in any case.
                    m_objErpBSO.PagamentosRecebimentos.Liquidacoes.AdicionaLinha(
                            (CctBE100.CctBEDocumentoLiq)m_objDocumento
                        , m_objErpBSO.Base.Filiais.CodigoFilial
                        , strModulo
                        , strTipoDoc
                        , strSerieDoc
                        , Convert.ToInt32(double.Parse(strNumDocInt))
                        , intNumPrestacao
                        , strEstado
                        , lngNumTrans
                        , ref dblValorDuplicado
                        , ref dblValorDescontoDuplicado
                        );
                }
                // These references are cleared only on success, because an exception skips this
                // block.
                objLstNDoc = null;
                objLstNFDoc = null;
                objLstNLinDoc = null;
                objNode = null;
                objListaTemp = null;
            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace, and no wrapping or
                // cleanup happens here.
                throw;
            }
        }


        //=================================================================================================
        // Devolve o código de um artigo do seu ERP com base no código de barras da entidade associada
        //=================================================================================================
        private string DaArtigoAssociado(string strBuyerPartNumber, ref string strSellerPartNumber, ref string strStandardPartNumber
                                        , bool blnUsaArtigoEntidade, ref string strErrosInt, string strTipoEntidade, string strEntidadeAssociada)
        {
            // Stays empty when no item is found or when the entity type is neither "C" nor "F".
            // Failures only add a line to strErrosInt, so the caller has to inspect that text.
            string result = "";

            string strSQL = "";

            StdBELista objListaTemp = null;
            ADORecordSetHelper objRs = null;

            string strEntidade = "";
            try
            {
                string strFormato = "eTrans";
                // Reads the entity's "B2BArtigosParceiro" communication attribute for format
                // "eTrans". strFormato is a local variable, so any change made through the ref
                // parameter is discarded.
                strEntidade = m_objErpBSO.DSO.Plat.Utils.FStr(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref strFormato, strTipoEntidade, strEntidadeAssociada, "B2BArtigosParceiro"));

                // The associated entity is used when the attribute is empty, but only when the
                // flag is set. Without the flag an empty strEntidade is harmless, because those
                // branches never read it.
                if ((Strings.Len(strEntidade) <= 0 && blnUsaArtigoEntidade))
                {
                    strEntidade = strEntidadeAssociada;
                }

                // For customers with the flag set, the first non-empty number wins. The buyer
                // number is matched against ReferenciaCli, while the seller number and then the
                // standard number are matched against CDU_CodBarrasEntidade, always filtered by
                // Cliente.
                if (strTipoEntidade == "C")
                {
                    if (blnUsaArtigoEntidade)
                    {
                        if (Strings.Len(strBuyerPartNumber) > 0)
                        {
                            objRs = m_objErpBSO.DSO.Base.ArtigosClientes.EditaPersonalizado("Artigo", "ReferenciaCli = '" + EscapaTextoSql(strBuyerPartNumber) + "' AND Cliente = '" + EscapaTextoSql(strEntidade) + "'");
                        }
                        else if (Strings.Len(strSellerPartNumber) > 0)
                        {
                            objRs = m_objErpBSO.DSO.Base.ArtigosClientes.EditaPersonalizado("Artigo", "CDU_CodBarrasEntidade = '" + EscapaTextoSql(strSellerPartNumber) + "' AND Cliente = '" + EscapaTextoSql(strEntidade) + "'");
                        }
                        else if (Strings.Len(strStandardPartNumber) > 0)
                        {
                            objRs = m_objErpBSO.DSO.Base.ArtigosClientes.EditaPersonalizado("Artigo", "CDU_CodBarrasEntidade = '" + EscapaTextoSql(strStandardPartNumber) + "' AND Cliente = '" + EscapaTextoSql(strEntidade) + "'");
                        }
                        else
                        {
                            // With no number to search for, objRs stays null, so the block below
                            // is skipped and the result stays empty.
                            strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(134, "TTE") + Environment.NewLine;
                        }

                        if (objRs != null)
                        {
                            // The item is read from the record the set is positioned on, so with
                            // several matches only one item code is returned.
                            if (objRs.RecordCount > 0)
                            {
                                result = m_objErpBSO.DSO.Plat.Utils.FStr(objRs.GetField("Artigo"));
                            }
                            else
                            {
                                //Mensagem de Erro diferente conforme estejamos
                                //a utilizar a entidade associada ou a entidade de destino.
                                if (strEntidadeAssociada == strEntidade)
                                {
                                    strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(60, "TTE"), strEntidade, strBuyerPartNumber) + Environment.NewLine;
                                }
                                else
                                {
                                    strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(61, "TTE"), strEntidade, strEntidadeAssociada, strBuyerPartNumber) + Environment.NewLine;
                                }

                            }
                        }
                    }
                    else
                    {
                        // Without the flag, the lookup is by barcode, seller number first and then
                        // standard number. The buyer number is ignored here.
                        if (Strings.Len(strSellerPartNumber) > 0)
                        {
                            // The number is passed by reference, so any change the call makes to
                            // it also reaches the caller's variable.
                            result = m_objErpBSO.Base.Artigos.DaArtigoComCodBarras(ref strSellerPartNumber);

                            if (!(Strings.Len(result) > 0))
                            {
                                strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13963, "GCP"), strSellerPartNumber) + Environment.NewLine;
                            }
                        }
                        else if (Strings.Len(strStandardPartNumber) > 0)
                        {
                            result = m_objErpBSO.Base.Artigos.DaArtigoComCodBarras(ref strStandardPartNumber);

                            if (!(Strings.Len(result) > 0))
                            {
                                strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13963, "GCP"), strStandardPartNumber) + Environment.NewLine;
                            }
                        }
                        else
                        {
                            strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(134, "TTE") + Environment.NewLine;
                        }
                    }
                }
                else if (strTipoEntidade == "F")
                {
                    if (blnUsaArtigoEntidade)
                    {
                        if (Strings.Len(strSellerPartNumber) > 0)
                        {
                            // With seller "AB'1" and entity "F001", this builds "... ReferenciaFor
                            // = 'AB''1' AND Fornecedor = 'F001'".
                            strSQL = "SELECT Artigo FROM ArtigoFornecedor WHERE ReferenciaFor = '" + EscapaTextoSql(strSellerPartNumber) + "' AND Fornecedor = '" + EscapaTextoSql(strEntidade) + "'";
                            objListaTemp = m_objErpBSO.Consulta(strSQL);
                            objRs = objListaTemp.DataSet;
                        }
                        else if (Strings.Len(strBuyerPartNumber) > 0)
                        {
                            strSQL = "SELECT Artigo FROM ArtigoFornecedor WHERE CDU_CodBarrasEntidade = '" + EscapaTextoSql(strBuyerPartNumber) + "' AND Fornecedor = '" + EscapaTextoSql(strEntidade) + "'";
                            objListaTemp = m_objErpBSO.Consulta(strSQL);
                            objRs = objListaTemp.DataSet;
                        }
                        else if (Strings.Len(strStandardPartNumber) > 0)
                        {
                            strSQL = "SELECT Artigo FROM ArtigoFornecedor WHERE CDU_CodBarrasEntidade = '" + EscapaTextoSql(strStandardPartNumber) + "' AND Fornecedor = '" + EscapaTextoSql(strEntidade) + "'";
                            objListaTemp = m_objErpBSO.Consulta(strSQL);
                            objRs = objListaTemp.DataSet;
                        }
                        else
                        {
                            strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(134, "TTE") + Environment.NewLine;
                        }

                        // As in the customer branch, objRs stays null when no number was given, so
                        // only the 134 message is recorded.
                        if (objRs != null)
                        {
                            if (objRs.RecordCount > 0)
                            {
                                result = m_objErpBSO.DSO.Plat.Utils.FStr(objRs.GetField("Artigo"));
                            }
                            else
                            {
                                //Mensagem de Erro diferente conforme estejamos
                                //a utilizar a entidade associada ou a entidade de destino.
                                if (strEntidadeAssociada == strEntidade)
                                {
                                    strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(60, "TTE"), strEntidade, strBuyerPartNumber) + Environment.NewLine;
                                }
                                else
                                {
                                    strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(61, "TTE"), strEntidade, strEntidadeAssociada, strBuyerPartNumber) + Environment.NewLine;
                                }

                            }
                        }
                    }
                    else
                    {
                        // This is the same barcode fallback as for customers without the flag.
                        if (Strings.Len(strSellerPartNumber) > 0)
                        {
                            result = m_objErpBSO.Base.Artigos.DaArtigoComCodBarras(ref strSellerPartNumber);

                            if (!(Strings.Len(result) > 0))
                            {
                                strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13963, "GCP"), strSellerPartNumber) + Environment.NewLine;
                            }
                        }
                        else if (Strings.Len(strStandardPartNumber) > 0)
                        {
                            result = m_objErpBSO.Base.Artigos.DaArtigoComCodBarras(ref strStandardPartNumber);

                            if (!(Strings.Len(result) > 0))
                            {
                                strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13963, "GCP"), strStandardPartNumber) + Environment.NewLine;
                            }
                        }
                        else
                        {
                            strErrosInt = strErrosInt + m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(134, "TTE") + Environment.NewLine;
                        }

                    }
                }
                // Cleared only on success; a thrown exception leaves straight through the rethrow
                // below.
                objRs = null;
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the errors already collected in strErrosInt still reach
                // the caller through the ref parameter.
                throw;
            }

            return result;
        }

        private static string EscapaTextoSql(string strValor)
        {
            // Doubles each single quote, so "a'b" becomes "a''b", and null stays null. Only quotes
            // are handled, so the result is fit only for text placed inside single-quoted SQL
            // literals.
            return strValor == null ? null : strValor.Replace("'", "''");
        }
    }
}
