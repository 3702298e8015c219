/*
 * Fills the sales document held in m_objDocumento from an XML invoice. It reads the header
 * reference, issue date and currency, the signature and certificate number, and the
 * delivery-address user fields. It then turns each InvoiceItemDetail whose article resolves into
 * one document line, which is appended with AdicionaLinha and then edited through
 * Linhas.GetEdita(linhaCorrigida). A missing mandatory node raises ExpectedException with a
 * localized resource message, while article-mapping errors gathered in strErro are raised only
 * after every item is processed. Totals are calculated last, once all lines are complete.
 */
using Primavera.Platform.Exceptions;
using PrimaveraSupportNetSupport.PInvoke.SafeNative;
using System;
using System.Windows.Forms;
using System.Xml;
using UpgradeHelpers.Helpers;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {

        /// <summary>
        /// Expects m_objDocumento to already carry entity type, entity, document type, rounding and
        /// operation type, because these are read here and never set.
        /// </summary>
        private void ConstroiDocumentoFinanceiroVendas(XmlDocument objXmlDoc)
        {
            XmlNodeList objXmlNos = null;
            XmlNodeList objXmlItens = null;
            XmlNode objXmlItem = null;
            string artigo = string.Empty;
            double dblQuantidade = 0.0;
            double dblPrecoUnitario = 0.0;
            string strUnidade = string.Empty;
            string strErro = string.Empty;
            // Declared dynamic so that client and other-party records can both be held and their
            // CamposUtil reached without a shared type; it keeps its value from one item to the
            // next.
            dynamic objEntidade = null;
            bool bln_IgnoraDescAdc = false;
            bool add = false;
            string strArtigoAssociado = string.Empty;
            string strPKArtigoAssociado = string.Empty;
            string strCodigoArtPartilhado = string.Empty;
            float sngTaxa = 0;
            string codImposto = string.Empty;
            float sngTaxaImposto = 0;
            string Assinatura = string.Empty;
            string CharAssinaturaDe4 = string.Empty;
            string CharAssinaturaAte4 = string.Empty;
            // One-based index of the document line the current item edits.
            int linhaCorrigida = 0;
            try
            {
                strErro = "";
                // Related data is filled in before any XML value is written, so the reference,
                // date and currency set below are not overwritten by it; the type is held in a
                // local because the parameter is passed by ref.
                int tipoDadosRelacionados = 5;
                m_objErpBSO.Vendas.Documentos.PreencheDadosRelacionados((VndBE100.VndBEDocumentoVenda)m_objDocumento, ref tipoDadosRelacionados);
                // The first RefNum becomes both the reference and the requisition; an absent node
                // aborts the whole build.
                objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceNumber/Reference/RefNum");
                if (objXmlNos.Count == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13960, "GCP"));
                }
                m_objDocumento.Referencia = objXmlNos[0].InnerText;
                m_objDocumento.Requisicao = objXmlNos[0].InnerText;
                // Unlike the absolute paths used elsewhere, GetElementsByTagName matches
                // InvoiceIssueDate at any depth, and the first match in document order is used.
                objXmlNos = objXmlDoc.GetElementsByTagName("InvoiceIssueDate");
                if (objXmlNos.Count == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13961, "GCP"));
                }
                m_objDocumento.DataDoc = modBSFormatoFuncoes.GetDateFromString(objXmlNos[0].InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
                // The issue date is used for both the load and the unload date.
                modBSFormatoFuncoes.PreencheDatasCargaDescargaDocumento(m_objErpBSO, m_objDocumento, "V", Convert.ToDateTime(m_objDocumento.DataDoc), Convert.ToDateTime(m_objDocumento.DataDoc));
                objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceCurrency/Currency/CurrencyCoded");
                if (objXmlNos.Count == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13962, "GCP"));
                }
                m_objDocumento.Moeda = objXmlNos[0].InnerText;
                // Entity and financial discounts are forced to zero whatever the related data
                // supplied.
                m_objDocumento.DescEntidade = 0;
                m_objDocumento.DescFinanceiro = 0;
                // The signature note is looked up by NoteID 'DGCI' first and by '6' only when that
                // finds nothing; if neither exists the signature fields are left untouched.
                objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/ListOfStructuredNote/StructuredNote[NoteID='DGCI']/GeneralNote");
                if (objXmlNos.Count == 0)
                {
                    objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/ListOfStructuredNote/StructuredNote[NoteID='6']/GeneralNote");
                }
                if (objXmlNos.Count > 0)
                {
                    Assinatura = objXmlNos[0].InnerText;
                    m_objDocumento.Assinatura = Assinatura;
                    m_objDocumento.VersaoAssinatura = "1";
                    // The certificate is extracted only when the signature contains the phrase,
                    // matched case-insensitively under the current culture.
                    if (!(Assinatura.IndexOf("Processado por programa certificado", StringComparison.CurrentCultureIgnoreCase) < 0))
                    {
                        // Start of the certificate number: the 1-based position three characters
                        // after the first 'º', past "º ". Example: with 'º' at zero-based index 10,
                        // IndexOf gives 10 and the result is 13. If there is no 'º', IndexOf
                        // returns -1 and the start becomes 2.
                        CharAssinaturaDe4 = Convert.ToString(Assinatura.IndexOf('º') + 1 + 2);
                        // InStr searches one-based from the start position, compares as text, and
                        // returns 0 when no '/' follows; subtracting 1 then gives -1, and the
                        // Substring below reads that as "take the rest of the text".
                        CharAssinaturaAte4 = Convert.ToString(
                            Microsoft.VisualBasic.Strings.InStr(
                                Convert.ToInt32(
                                    double.Parse(CharAssinaturaDe4)),
                                    Assinatura, "/", Microsoft.VisualBasic.CompareMethod.Text) - 1
                            );
                        // The number runs from the start to CharAssinaturaAte4, or to the end of the
                        // text when no '/' follows. Example: for a start of 13 and a '/' at position
                        // 17, CharAssinaturaAte4 is 16, so the length is 4 ("nº 1234/AT" gives
                        // "1234").
                        m_objDocumento.Certificado = Assinatura.Substring(Convert.ToInt32(double.Parse(CharAssinaturaDe4)) - 1, double.Parse(CharAssinaturaAte4) < 0 ? Assinatura.Length - (Convert.ToInt32(double.Parse(CharAssinaturaDe4)) - 1) :
                                Convert.ToInt32(double.Parse(CharAssinaturaAte4) - double.Parse(CharAssinaturaDe4) + 1));
                    }
                }
                // Each delivery field is written only when its node exists; the CamposUtil entry
                // is indexed by name and must exist on the document.
                objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/PartyID/Identifier/Ident");
                if (objXmlNos.Count > 0)
                {
                    m_objDocumento.CamposUtil["CDU_CodJMLocalEntrega"].Valor = objXmlNos[0].InnerText;
                }
                objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/NameAddress/Name1");
                if (objXmlNos.Count > 0)
                {
                    m_objDocumento.CamposUtil["CDU_NomeEntrega"].Valor = objXmlNos[0].InnerText;
                }

                objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/NameAddress/Street");
                if (objXmlNos.Count > 0)
                {
                    m_objDocumento.CamposUtil["CDU_MoradaEntrega"].Valor = objXmlNos[0].InnerText;
                }
                objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/NameAddress/PostalCode");
                if (objXmlNos.Count > 0)
                {
                    m_objDocumento.CamposUtil["CDU_CodPostalEntrega"].Valor = objXmlNos[0].InnerText;
                }
                objXmlNos = objXmlDoc.SelectNodes("/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/NameAddress/City");
                if (objXmlNos.Count > 0)
                {
                    m_objDocumento.CamposUtil["CDU_LocalCodPostalEntrega"].Valor = objXmlNos[0].InnerText;
                }

                // With no items the loop does nothing, but totals are still calculated.
                objXmlItens = objXmlDoc.SelectNodes("/Invoice/InvoiceDetail/ListOfInvoiceItemDetail/InvoiceItemDetail");

                linhaCorrigida = 0;

                for (int i = 0; i <= objXmlItens.Count - 1; i++)
                {
                   linhaCorrigida = linhaCorrigida + 1;
                    // Per-item values are cleared so an item without a part number does not
                    // inherit the previous item's codes.
                    artigo = string.Empty;
                    strArtigoAssociado = string.Empty;
                    strPKArtigoAssociado = string.Empty;
                    strCodigoArtPartilhado = string.Empty;
                    objXmlItem = objXmlItens[i];
                    objXmlNos = objXmlItem.SelectNodes("InvoiceBaseItemDetail/ItemIdentifiers/PartNumbers/BuyerPartNumber/PartNum/PartID");
                    if (objXmlNos.Count > 0)
                    {
                        strArtigoAssociado = objXmlNos[0].InnerText;
                    }
                    // The StandardPartNumber identifier is optional; when absent the shared code
                    // is passed as empty.
                    objXmlNos = objXmlItem.SelectNodes("InvoiceBaseItemDetail/ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier");
                    if (!(objXmlNos == null))
                    {
                        if (objXmlNos.Count > 0)
                        {
                            strCodigoArtPartilhado = objXmlNos[0].InnerText;
                        }
                        else
                        {
                            strCodigoArtPartilhado = string.Empty;
                        }
                    }
                    else
                    {
                        strCodigoArtPartilhado = string.Empty;
                    }

                    strPKArtigoAssociado = string.Empty;
                    // Held in a local because DaValorAtributoComunicacaoEntidade takes the format
                    // by ref.
                    string strFormato = "eTrans";
                    // The entity's "B2BUtilArtigosParceiro" communication attribute is read again
                    // for each item and converted with FBool; its value is passed to
                    // DaArtigoAssociado.
                    add = m_objErpBSO.DSO.Plat.Utils.FBool(
                            modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(
                                m_objErpBSO,
                                ref strFormato,
                                Convert.ToString(m_objDocumento.TipoEntidade),
                                Convert.ToString(m_objDocumento.Entidade),
                                "B2BUtilArtigosParceiro"));

                    // DaArtigoAssociado returns the ERP article code; the associated key, the
                    // shared code and strErro are passed by ref and may be changed by it.
                    artigo = DaArtigoAssociado(strArtigoAssociado, ref strPKArtigoAssociado,
                        ref strCodigoArtPartilhado, add, ref strErro,
                        Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade));


                    // Items whose article is empty add no line, and the loop moves on.
                    if (Microsoft.VisualBasic.Strings.Len(artigo) > 0)
                    {
                        objXmlNos = objXmlItem.SelectNodes("InvoiceBaseItemDetail/TotalQuantity/Quantity/QuantityValue");
                        if (objXmlNos.Count == 0)
                        {
                            throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13973, "GCP"));
                        }

                        // DaXmlValor prepares the text before double.Parse, which uses the current
                        // culture.
                        dblQuantidade = double.Parse(
                            modBSFormatoFuncoes.DaXmlValor(objXmlNos[0].InnerText));
                        objXmlNos = objXmlItem.SelectNodes("InvoicePricingDetail/ListOfPrice/Price/UnitPrice/UnitPriceValue");
                        if (objXmlNos.Count == 0)
                        {
                            throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13974, "GCP"));
                        }
                        // The unit price is rounded to three decimals before any eco-tax
                        // adjustment.
                        dblPrecoUnitario = u2lpri.Arredonda(double.Parse(
                            modBSFormatoFuncoes.DaXmlValor(objXmlNos[0].InnerText)), 3);

                        if (Convert.ToString(
                            m_objDocumento.TipoEntidade) == "C")
                        {
                            // objEntidade is set only for entity types "C" and "O". For any other type it
                            // stays null, and the dynamic call below fails.
                            objEntidade = m_objErpBSO.Base.Clientes.Edita(
                                Convert.ToString(
                                m_objDocumento.Entidade));
                        }
                        else if (Convert.ToString(
                                    m_objDocumento.TipoEntidade) == "O")
                        {
                            objEntidade = m_objErpBSO.Base.OutrosTerceiros.Edita(
                                    Convert.ToString(
                                        m_objDocumento.Entidade));
                        }
                        // Eco-tax is subtracted only when the entity has the user field, the field
                        // is true, and the article is marked SujeitoEcotaxa. Example: 10.500 minus
                        // an EcoValor of 0.25, with document rounding 2, gives 10.25.
                        if (Convert.ToBoolean(
                            objEntidade.CamposUtil.Existe("CDU_PrecoComEcoTaxB2B")))
                        {
                            if (Convert.ToBoolean(
                                objEntidade.CamposUtil["CDU_PrecoComEcoTaxB2B"].Valor))
                            {
                                if (ReflectionHelper.GetPrimitiveValue<bool>(
                                    m_objErpBSO.Base.Artigos.DaValorAtributo(
                                        artigo, "SujeitoEcotaxa")))
                                {
                                    dblPrecoUnitario = u2lpri.Arredonda(
                                        dblPrecoUnitario
                                        - ReflectionHelper.GetPrimitiveValue<double>(m_objErpBSO.Base.Artigos.DaValorAtributo(artigo, "EcoValor")),
                                        (short)m_objDocumento.Arredondamento);
                                }
                            }
                        }

                        // Empty warehouse and location are passed by ref to AdicionaLinha.
                        string strArmazem = string.Empty;
                        string strLocalizacao = string.Empty;
                        // Appends the line with the resolved article, quantity and net price.
                        m_objErpBSO.Vendas.Documentos.AdicionaLinha((VndBE100.VndBEDocumentoVenda)m_objDocumento, artigo, ref
                            dblQuantidade, ref strArmazem, ref strLocalizacao, dblPrecoUnitario, -1, "", 1, 1, 1);
                        // The line's user fields are initialised before any of them is set, so the
                        // CDU_GeneralNoteJM value written later is not reset by this call.
                        modBSFormatoFuncoes.InitCDUs(m_objErpBSO,
                                m_objDocumento.Linhas.GetEdita(linhaCorrigida), "V", Convert.ToString(m_objDocumento.Tipodoc),
                                false);
                        // The XML quantity is written back onto the line after AdicionaLinha.
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).Quantidade = dblQuantidade;
                        objXmlNos = objXmlItem.SelectNodes("InvoiceBaseItemDetail/TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded");
                        if (objXmlNos.Count == 0)
                        {
                            throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13975, "GCP"));
                        }
                        // The XML unit code is mapped to an ERP unit, and an unmapped code aborts
                        // the build with the XML code inserted in the message.
                        strUnidade = m_MapUnidades.DaUnidadePRI(objXmlNos[0].InnerText);

                        if (Microsoft.VisualBasic.Strings.Len(strUnidade) == 0)
                        {
                            throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Strings.Formata(
                                m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13966, "GCP"), objXmlNos[0].InnerText));
                        }
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).Unidade = strUnidade;
                        // All three line discounts are cleared, so only the XML price counts.
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).Desconto1 = 0;
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).Desconto2 = 0;
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).Desconto3 = 0;
                        codImposto = string.Empty;
                        sngTaxa = 0;
                        sngTaxaImposto = 0;
                        // TaxPercent is read without a count check, unlike the other line nodes.
                        objXmlNos = objXmlItem.SelectNodes("InvoicePricingDetail/Tax/TaxPercent");
                        sngTaxa = float.Parse(
                            modBSFormatoFuncoes.FormataSeparadorDecimal(objXmlNos[0].InnerText));
                        // A positive rate looks up the VAT code for that rate, so 23 becomes
                        // DaIva(23). Otherwise the article's own VAT code is used, and its rate
                        // must equal the XML rate. An XML rate of 0 against an article code rated
                        // 6 throws.
                        if (sngTaxa > 0)
                        {
                            codImposto = m_objErpBSO.Base.Iva.DaIva(sngTaxa);
                        }
                        else
                        {
                            codImposto =
                                ReflectionHelper.GetPrimitiveValue<string>(
                                    m_objErpBSO.Base.Artigos.DaValorAtributo(artigo, "Iva"));
                            sngTaxaImposto =
                                ReflectionHelper.GetPrimitiveValue<float>(
                                    m_objErpBSO.Base.Iva.DaValorAtributo(codImposto, "Taxa"));
                            if (!(sngTaxaImposto == sngTaxa))
                            {
                                throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", m_objErpBSO.DSO.Plat.Strings.Formata(
                                    "O artigo a integrar é isento de Iva. A taxa definida para o artigo '@1@.' é superior a 0%", artigo));
                            }
                        }
                        // TaxaIva takes the XML rate, not the rate stored on the VAT code.
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).CodIva = codImposto;
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).TaxaIva = sngTaxa;
                        // The buyer's line number goes through double before int, so "10" becomes
                        // 10; the node is read without a count check.
                        objXmlNos = objXmlItem.SelectNodes("InvoiceBaseItemDetail/LineItemNum/BuyerLineItemNum");
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).B2BNumLinhaOrig = Convert.ToInt32(double.Parse(objXmlNos[0].InnerText));


                        // Reset for each item so a true value from an earlier item does not carry
                        // over.
                        bln_IgnoraDescAdc = false;

                        // The flag is read only when the user field is defined for the entity's
                        // table. Clients are queried by entity alone, other parties by entity and
                        // type.
                        if (Convert.ToString(m_objDocumento.TipoEntidade) == "C")
                        {
                            if (m_objErpBSO.Base.Clientes.DaDefCamposUtil().Existe("CDU_IgnoraDescArtB2B"))
                            {
                                bln_IgnoraDescAdc = ReflectionHelper.GetPrimitiveValue<bool>(
                                    m_objErpBSO.Base.Clientes.DaValorAtributo(
                                        Convert.ToString(m_objDocumento.Entidade), "CDU_IgnoraDescArtB2B"));
                            }
                        }
                        else if (Convert.ToString(m_objDocumento.TipoEntidade) == "O")
                        {
                            if (m_objErpBSO.Base.OutrosTerceiros.DaDefCamposUtil().Existe("CDU_IgnoraDescArtB2B"))
                            {
                                bln_IgnoraDescAdc = ReflectionHelper.GetPrimitiveValue<bool>(
                                    m_objErpBSO.Base.OutrosTerceiros.DaValorAtributo(
                                        Convert.ToString(m_objDocumento.Entidade),
                                        Convert.ToString(m_objDocumento.TipoEntidade), "CDU_IgnoraDescArtB2B"));
                            }
                        }
                        // When the flag is true the XML description is ignored and the ERP
                        // description in the entity's language is used.
                        if (bln_IgnoraDescAdc)
                        {
                            m_objDocumento.Linhas.GetEdita(linhaCorrigida).Descricao = ReflectionHelper.GetPrimitiveValue(
                                modBSFormatoFuncoes.DaDescricaoArtigoIdioma(m_objErpBSO,
                                    Convert.ToString(m_objDocumento.TipoEntidade),
                                    Convert.ToString(m_objDocumento.Entidade), artigo));
                        }
                        else
                        {
                            // Without the flag, the XML ItemDescription is preferred and the ERP
                            // description is only a fallback.
                            objXmlNos = objXmlItem.SelectNodes("InvoiceBaseItemDetail/ItemIdentifiers/ItemDescription");
                            if (objXmlNos.Count > 0)
                            {
                                 m_objDocumento.Linhas.GetEdita(linhaCorrigida).Descricao = objXmlNos[0].InnerText;
                            }
                            else
                            {
                                m_objDocumento.Linhas.GetEdita(linhaCorrigida).Descricao = ReflectionHelper.GetPrimitiveValue(
                                    modBSFormatoFuncoes.DaDescricaoArtigoIdioma(m_objErpBSO,
                                        Convert.ToString(m_objDocumento.TipoEntidade),
                                        Convert.ToString(m_objDocumento.Entidade), artigo));
                            }
                        }
                        // This XPath compares NoteID as a number, unlike the quoted '6' used in
                        // the header lookup.
                        objXmlNos = objXmlItem.SelectNodes("ListOfStructuredNote/StructuredNote[NoteID = 6]/GeneralNote");
                        if (objXmlNos.Count > 0)
                        {
                            m_objDocumento.Linhas.GetEdita(linhaCorrigida).CamposUtil["CDU_GeneralNoteJM"].Valor = objXmlNos[0].InnerText;
                        }
                        // The conversion factor is cleared and the operation type is copied from
                        // the document header.
                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).FactorConv = 0;

                        m_objDocumento.Linhas.GetEdita(linhaCorrigida).TipoOperacao =
                            m_objDocumento.TipoOperacao;
                    }

                    linhaCorrigida = Convert.ToInt32(m_objDocumento.Linhas.NumItens);
                }
                // Mapping errors are raised only after every item has been processed; lines added
                // so far remain on the document object.
                if (Microsoft.VisualBasic.Strings.Len(strErro) > 0)
                {
                    throw new ExpectedException(3000, "_ConstroiDocumentoDEBITNOTE", strErro);
                }
                // Totals are calculated only after all lines carry their final price, unit, VAT
                // and discounts.
                m_objErpBSO.Vendas.Documentos.CalculaValoresTotais((VndBE100.VndBEDocumentoVenda)m_objDocumento);
                objXmlNos = null;
                objXmlItens = null;
                objXmlItem = null;
            }
            catch
            {
                // Rethrows unchanged, so every exception, ExpectedException included, reaches the
                // caller with its stack trace.
                throw;
            }
        }
    }
}
