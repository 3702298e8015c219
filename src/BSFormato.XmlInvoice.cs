/*
 * Turns the sales document in m_objDocumento into the partner's invoice message by filling XML
 * templates read from the TTE folder under the instance's configuration path. The header template
 * is loaded into the caller's document, while each article line gets its own copy of the line
 * template, is filled there and is then imported into the header's item list. DaNoXml is the
 * single lookup for every required node, and a missing node or required value becomes an
 * ExpectedException with a localized message. ConstroiXmlINVOICE catches every exception and
 * reports it as false plus strErros, and eco-tax is totalled per qualifier over the lines and
 * written to the summary last.
 */
using System;
using System.Collections;
using System.Xml;
using Microsoft.VisualBasic;
using Primavera.Platform.Collections;
using Primavera.Platform.Exceptions;
using UpgradeHelpers.Helpers;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {
        /// <summary>
        /// Fills objXmlDoc from the invoice header template for the sales invoice (or credit or debit
        /// note) in m_objDocumento, adds one detail block per article line and the lines' eco-tax to
        /// the summary. Each required template node is looked up and only its first match is filled.
        /// Returns true when every field is filled. On any exception it returns false with the
        /// message in strErros, and objXmlDoc may be left partly filled.
        /// </summary>
        private bool ConstroiXmlINVOICE(XmlDocument objXmlDoc, ref string strErros)
        {
            XmlDocument objXmlDocLinha = null;
            XmlNode objXmlLista = null;
            XmlNode objXmlNo = null;
            VndBE100.VndBELinhaDocumentoVenda objLinha = null;
            // Maps each qualifier to a running eco-tax total in insertion order, so the summary
            // lists qualifiers in the order the lines first used them.
            PrimaveraOrderedDictionary colEcotaxa = new PrimaveraOrderedDictionary();
            string strPasta = "";
            string strValor = "";
            string strModulo = "";
            string strEntidadeParceiro = "";
            string strQualificador = "";
            string strCodBarrasEntidade = "";
            bool blnArtigosParceiro = false;
            // Counts only the lines actually sent and feeds NumberOfLines.
            int intNumLinhas = 0;
            int intArredondamento = 0;
            double dblEcotaxa = 0;

            try
            {
                // Cleared first, so a true return never carries text the caller passed in.
                strErros = "";

                // Ler os ficheiros XML
                strPasta = m_objErpBSO.DSO.Plat.RegistryPrimavera.DaPercursoConfigEx(m_objErpBSO.Contexto.Instancia);
                try
                {
                    // Load replaces whatever the caller's document held. The path is a plain
                    // concatenation with a backslash, and any failure to read or parse the file
                    // becomes the same localized message, with the original exception dropped.
                    objXmlDoc.Load(strPasta + @"TTE\" + BSConstantes.INVOICE_TEMPLATE);
                }
                catch (Exception)
                {
                    throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13865, "GCP"));
                }

                // Número e data da fatura
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceNumber/Reference/RefNum", 13866).InnerText = modBSFormatoFuncoes.CodificaXmlDocumentoID(m_objErpBSO, m_objDocumento);
                // The date uses the same AAAAMMDD_T_HHMMSS_0000 pattern that the order builders
                // use to parse incoming dates.
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceIssueDate", 13867).InnerText = modBSFormatoFuncoes.GetStringFromDate(Convert.ToDateTime(m_objDocumento.DataDoc), modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);

                // Tipo de fatura: only a financial document is sent, with the partner's code of its
                // document type.
                strValor = ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Vendas.TabVendas.DaValorAtributo(Convert.ToString(m_objDocumento.Tipodoc), "CDU_TipoDocumentoJM"));
                // Two conditions share one message: a document type that is not financial, or an
                // empty partner type code, both stop the invoice.
                if (ReflectionHelper.GetPrimitiveValue<int>(m_objErpBSO.Vendas.TabVendas.DaValorAtributo(Convert.ToString(m_objDocumento.Tipodoc), "TipoDocumento")) != (int)TTEConstantes.GCPTipoDocumento.GCPdocfinanceiro || Strings.Len(strValor) == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13873, "GCP"));
                }
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceType/InvoiceTypeCoded", 13872).InnerText = strValor;

                // Número da encomenda do cliente
                if (Strings.Len(Convert.ToString(m_objDocumento.Referencia)) == 0)
                {
                    // For an order built by PreencheCabecalhoEncomenda, Referencia holds the
                    // buyer's order number, which is echoed back here. An empty reference stops
                    // the invoice.
                    throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13868, "GCP"));
                }
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceReferences/PurchaseOrderReference/PurchaseOrderNumber/Reference/RefNum", 13869).InnerText = Convert.ToString(m_objDocumento.Referencia);

                // A credit note refers to the document it returns; any other document drops the block.
                objXmlNo = DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceReferences/ListOfRelatedInvoiceRef/RelatedInvoiceRef/InvoiceNumber/Reference/RefNum", 13870);
                strValor = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_NumDocDevolucao"].Valor);
                if (Strings.Len(strValor) > 0)
                {
                    objXmlNo.InnerText = strValor;
                }
                else
                {
                    // With no return document the whole block is cut. From RefNum, four ParentNode
                    // steps reach ListOfRelatedInvoiceRef, which is removed from
                    // InvoiceReferences, the fifth step up.
                    objXmlNo.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.RemoveChild(objXmlNo.ParentNode.ParentNode.ParentNode.ParentNode);
                }

                // The currency code is written as the document's Moeda is stored, with no mapping.
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceCurrency/Currency/CurrencyCoded", 13912).InnerText = Convert.ToString(m_objDocumento.Moeda);

                // Código GLN do comprador (cliente ou outro terceiro)
                strValor = "";
                // Clients ("C") are read from the client table, and types "O" and "D" from the
                // other third parties, keyed also by type. Any other entity type leaves the code
                // empty and fails just below.
                if (Convert.ToString(m_objDocumento.TipoEntidade) == "C")
                {
                    strValor = ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Clientes.DaValorAtributo(Convert.ToString(m_objDocumento.Entidade), "CodigoGLN"));
                }
                else if (Convert.ToString(m_objDocumento.TipoEntidade) == "O" || Convert.ToString(m_objDocumento.TipoEntidade) == "D")
                {
                    strValor = ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.OutrosTerceiros.DaValorAtributo(Convert.ToString(m_objDocumento.Entidade), Convert.ToString(m_objDocumento.TipoEntidade), "CodigoGLN"));
                }
                if (Strings.Len(strValor) == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13876, "GCP"), m_objDocumento.Entidade));
                }
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceParty/BuyerParty/Party/PartyID/Identifier/Ident", 13877).InnerText = strValor;

                // Código GLN do emitente: the document's location, else the company's
                strValor = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_CodigoLocalizacao"].Valor);
                // The document's location code takes precedence and the company's GLN is only the
                // fallback. When neither exists, the message names the company code.
                if (Strings.Len(strValor) == 0)
                {
                    strValor = m_objErpBSO.Contexto.CodigoGLN;
                }
                if (Strings.Len(strValor) == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13878, "GCP"), m_objErpBSO.Contexto.CodEmp));
                }
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceParty/SellerParty/Party/PartyID/Identifier/Ident", 13879).InnerText = strValor;

                // Local de entrega
                strValor = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_CodJMLocalEntrega"].Valor);
                // Only the location code is required. Name, street, postal code and city are
                // written even when empty, and PreencheCabecalhoEncomenda sets each of these user
                // fields only when the order carried it.
                if (Strings.Len(strValor) == 0)
                {
                    throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13884, "GCP"));
                }
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/PartyID/Identifier/Ident", 13885).InnerText = strValor;
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/NameAddress/Name1", 13886).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_NomeEntrega"].Valor);
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/NameAddress/Street", 13887).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_MoradaEntrega"].Valor);
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/NameAddress/PostalCode", 13888).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_CodPostalEntrega"].Valor);
                DaNoXml(objXmlDoc, "/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/NameAddress/City", 13889).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_LocalCodPostalEntrega"].Valor);

                // Whether the entity's articles go by its own references
                strModulo = "eTrans";
                blnArtigosParceiro = m_objErpBSO.DSO.Plat.Utils.FBool(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref strModulo, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BUtilArtigosParceiro"));
                if (blnArtigosParceiro)
                {
                    // strModulo is passed by ref, so it is set again before the second call.
                    strModulo = "eTrans";
                    strEntidadeParceiro = m_objErpBSO.DSO.Plat.Utils.FStr(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref strModulo, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BArtigosParceiro"));
                    if (Strings.Len(strEntidadeParceiro) == 0)
                    {
                        // With no partner entity configured, the document's own entity is used for
                        // the ArtigosClientes lookups below.
                        strEntidadeParceiro = Convert.ToString(m_objDocumento.Entidade);
                    }
                }

                // The document's rounding serves as the number of decimal places for the eco-tax
                // amounts and the total.
                intArredondamento = Convert.ToInt32(m_objDocumento.Arredondamento);
                objXmlLista = DaNoXml(objXmlDoc, "/Invoice/InvoiceDetail/ListOfInvoiceItemDetail", 13890);

                // Linhas: article lines only; IEC lines and comments are not sent
                for (int i = 1; i <= Convert.ToInt32(m_objDocumento.Linhas.NumItens); i++)
                {
                    objLinha = (VndBE100.VndBELinhaDocumentoVenda)m_objDocumento.Linhas.GetEdita(i);
                    // IEC and comment lines are skipped before counting, so they neither appear in
                    // the message nor count in NumberOfLines.
                    if (objLinha.Artigo == BSConstantes.ARTIGO_IEC || modBSFormatoFuncoes.TipoLinhaComentario(objLinha.TipoLinha))
                    {
                        continue;
                    }
                    intNumLinhas++;

                    // A new document per line keeps one line's values from reaching the next, and
                    // the template file is read again for every line.
                    objXmlDocLinha = new XmlDocument();
                    try
                    {
                        objXmlDocLinha.Load(strPasta + @"TTE\" + BSConstantes.INVOICE_LINE_TEMPLATE);
                    }
                    catch (Exception)
                    {
                        throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13891, "GCP"));
                    }

                    // The partner's line number, required as in the shipping notice
                    objXmlNo = DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoiceBaseItemDetail/LineItemNum/BuyerLineItemNum", 13892);
                    // A line whose partner line number is 0 stops the whole invoice, not just that
                    // line.
                    if (objLinha.B2BNumLinhaOrig == 0)
                    {
                        throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13893, "GCP"));
                    }
                    objXmlNo.InnerText = Convert.ToString(objLinha.B2BNumLinhaOrig);

                    // Identificadores do artigo: own code, the entity's reference, the barcode
                    DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoiceBaseItemDetail/ItemIdentifiers/PartNumbers/SellerPartNumber/PartNum/PartID", 13894).InnerText = objLinha.Artigo;
                    // The article's barcode is the default. With partner articles, the entity's
                    // barcode replaces it when not empty and BuyerPartNumber is filled; otherwise
                    // that node keeps the template's text.
                    strValor = ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Artigos.DaValorAtributo(objLinha.Artigo, "CodBarras"));
                    if (blnArtigosParceiro)
                    {
                        DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoiceBaseItemDetail/ItemIdentifiers/PartNumbers/BuyerPartNumber/PartNum/PartID", 13894).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objErpBSO.Base.ArtigosClientes.DaValorAtributo(objLinha.Artigo, strEntidadeParceiro, "ReferenciaCli"));
                        strCodBarrasEntidade = m_objErpBSO.DSO.Plat.Utils.FStr(m_objErpBSO.Base.ArtigosClientes.DaValorAtributo(objLinha.Artigo, strEntidadeParceiro, "CDU_CodBarrasEntidade"));
                        if (Strings.Len(strCodBarrasEntidade) > 0)
                        {
                            strValor = strCodBarrasEntidade;
                        }
                    }
                    if (Strings.Len(strValor) == 0)
                    {
                        throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13932, "GCP"), objLinha.Artigo));
                    }
                    DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoiceBaseItemDetail/ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier", 13895).InnerText = strValor;
                    DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoiceBaseItemDetail/ItemIdentifiers/ItemDescription", 13897).InnerText = objLinha.Descricao;

                    // Quantidade, unidade, preço e IVA
                    DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoiceBaseItemDetail/TotalQuantity/Quantity/QuantityValue", 13898).InnerText = modBSFormatoFuncoes.FormataValor(objLinha.Quantidade, 3);
                    // The line's unit must map to a partner code, or the invoice stops with the
                    // unit named.
                    strValor = m_MapUnidades.DaUnidadeJM(objLinha.Unidade);
                    if (Strings.Len(strValor) == 0)
                    {
                        throw new ExpectedException(3000, "_ConstroiXmlINVOICE", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13900, "GCP"), objLinha.Unidade));
                    }
                    DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoiceBaseItemDetail/TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded", 13899).InnerText = strValor;
                    DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoicePricingDetail/ListOfPrice/Price/UnitPrice/UnitPriceValue", 13908).InnerText = modBSFormatoFuncoes.FormataValor(objLinha.PrecUnit, 3);
                    // The TaxPercent node is kept because the eco-tax goes two levels up, as a new
                    // last child of InvoicePricingDetail after the VAT Tax.
                    objXmlNo = DaNoXml(objXmlDocLinha, "InvoiceItemDetail/InvoicePricingDetail/Tax/TaxPercent", 13909);
                    objXmlNo.InnerText = modBSFormatoFuncoes.FormataValor(objLinha.TaxaIva, 2);

                    // Ecotaxa: a Tax after the VAT one, and its amount summed by qualifier
                    if (ReflectionHelper.GetPrimitiveValue<bool>(m_objErpBSO.Base.Artigos.DaValorAtributo(objLinha.Artigo, "SujeitoEcotaxa")))
                    {
                        // The amount is Quantidade × EcoValor rounded to the document's places;
                        // for example, 4 × 0.1234 = 0.4936 gives 0.49 with 2 places.
                        dblEcotaxa = PrimaveraSupportNetSupport.PInvoke.SafeNative.u2lpri.Arredonda(objLinha.Quantidade * ReflectionHelper.GetPrimitiveValue<double>(m_objErpBSO.Base.Artigos.DaValorAtributo(objLinha.Artigo, "EcoValor")), (short)intArredondamento);
                        strQualificador = m_objErpBSO.DSO.Plat.Utils.FStr(m_objErpBSO.Base.Residuos.DaValorAtributo(ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Artigos.DaValorAtributo(objLinha.Artigo, "Residuo")), "CDU_Qualificador"));
                        // Importing gives a copy owned by the line document, which AppendChild on
                        // that document requires.
                        objXmlNo.ParentNode.ParentNode.AppendChild(objXmlDocLinha.ImportNode(ConstroiInvoiceEcoTaxElement(strQualificador, modBSFormatoFuncoes.FormataValor(dblEcotaxa, intArredondamento), false), true));
                        // The first line with a qualifier starts from 0, so lines of 0.49 and 0.20
                        // under one qualifier total 0.69, a sum of amounts that were already
                        // rounded.
                        colEcotaxa[strQualificador] = (colEcotaxa.Contains(strQualificador) ? (double)colEcotaxa[strQualificador] : 0) + dblEcotaxa;
                    }

                    // The filled line is imported into the header document and appended, so items
                    // follow the document's line order.
                    objXmlLista.AppendChild(objXmlDoc.ImportNode(objXmlDocLinha.DocumentElement, true));
                }

                // For example, five document lines of which one is IEC and one a comment give 3.
                DaNoXml(objXmlDoc, "/Invoice/InvoiceSummary/NumberOfLines", 13907).InnerText = Convert.ToString(intNumLinhas);
                DaNoXml(objXmlDoc, "/Invoice/InvoiceSummary/InvoiceTotals/TotalAmountPayable/MonetaryValue/MonetaryAmount", 13910).InnerText = modBSFormatoFuncoes.FormataValor(Convert.ToDouble(m_objDocumento.TotalDocumento), intArredondamento);
                objXmlLista = DaNoXml(objXmlDoc, "/Invoice/InvoiceSummary/ListOfTaxSummary", 13911);
                // One summary tax element is added per qualifier; with no eco-tax article, the
                // list keeps only what the template had.
                foreach (DictionaryEntry objEcotaxa in colEcotaxa)
                {
                    objXmlLista.AppendChild(objXmlDoc.ImportNode(ConstroiInvoiceEcoTaxElement(Convert.ToString(objEcotaxa.Key), modBSFormatoFuncoes.FormataValor((double)objEcotaxa.Value, intArredondamento), true), true));
                }

                return true;
            }
            catch (Exception ex)
            {
                // Every failure ends here, whether from DaNoXml, a missing value or parsing. Only
                // the message survives, and objXmlDoc keeps whatever was filled before the
                // failure.
                strErros = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The first node at the path under objXmlNo; without it the build stops with the given
        /// message, raised from strOrigem.
        /// </summary>
        private XmlNode DaNoXml(XmlNode objXmlNo, string strXPath, int intRecurso, string strOrigem = "_ConstroiXmlINVOICE")
        {
            // A path starting with "/" is evaluated from the document root whatever node is given;
            // other paths are relative to objXmlNo.
            XmlNodeList objXmlNos = objXmlNo.SelectNodes(strXPath);
            if (objXmlNos.Count == 0)
            {
                throw new ExpectedException(3000, strOrigem, m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(intRecurso, "GCP"));
            }
            // With several matches only the first is returned and the rest stay as in the
            // template. strOrigem defaults to the invoice builder, so the order builders pass
            // their own name.
            return objXmlNos.Item(0);
        }
    }
}
