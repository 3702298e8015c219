/*
 * Builds a sales document from a SalesReport XML message. Header values (reference, document date,
 * load/unload dates, location code) are written onto the shared m_objDocumento, and optional
 * validity dates become comment lines. Each ItemDetail is then resolved to an ERP article and
 * added as a document line with quantity, mapped unit, price, buyer line number and description.
 * Related data is filled first and totals are recalculated only after every item is processed.
 * Article-lookup errors collected across all items are raised as one exception at the very end.
 */
using ErpBS100;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using Primavera.Platform.Exceptions;
using Primavera.Platform.Collections;
using System.Windows.Forms;

using UpgradeHelpers.DB;
using UpgradeHelpers.Helpers;

using System.Xml;
using Microsoft.VisualBasic;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {

        /// <summary>
        /// Reads TipoEntidade, Entidade, Tipodoc and TipoOperacao from m_objDocumento and uses
        /// m_objErpBSO and m_MapUnidades. The document must therefore already hold its entity and
        /// type before this runs.
        /// </summary>
        private void ConstroiDocumentoSALESREPORT(System.Xml.XmlDocument objXmlDoc)
        {

            System.Xml.XmlNodeList objXmlNos = null;
            System.Xml.XmlNodeList objXmlItens = null;
            System.Xml.XmlNode objXmlItem = null;
            // Passed by reference to DaArtigoAssociado for every item and checked once after the
            // loop, so all items are attempted before the document fails.
            string stLinhaErro = "";
            string linhaDataValidade = "";

            bool bLinhaTemRefCli;
            bool bIgnora;
            string stArtigo;
            string stArtigo2;
            string stRefCli;
            string stRefFor;
            double qtd = 0;
            double Pvp;
            double PvpOrigem;
            int iNumLinha;
            try
            {
                // Runs before any field is taken from the XML; nEdita is passed by reference and
                // not read afterwards.
                int nEdita = 5;
                m_objErpBSO.Vendas.Documentos.PreencheDadosRelacionados((VndBE100.VndBEDocumentoVenda)m_objDocumento, ref nEdita);
                m_objDocumento.CamposUtil["CDU_TipoFacturaJM"].Valor = "CON";

                // SalesReportID is mandatory and becomes the document reference; if it is missing,
                // ExpectedException 3000 is thrown with a localized message. Only the first
                // matching node is used, here and in every lookup below.
                objXmlNos = objXmlDoc.SelectNodes("/SalesReport/SalesReportHeader/SalesReportID");
                if (objXmlNos.Count == 0)
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoSALESREPORT", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13960, "GCP"));
                m_objDocumento.Referencia = objXmlNos.Item(0).InnerText;

                // The issue date is also mandatory.
                objXmlNos = objXmlDoc.SelectNodes("/SalesReport/SalesReportHeader/SalesReportIssueDate");
                if (objXmlNos.Count == 0)
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoORDER", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13961, "GCP"));

                // The same issue-date string is parsed twice: once into DataDoc and once into
                // CDU_DataAlteracaoJM. DataDoc is then used as both the load and the unload date.
                m_objDocumento.DataDoc = modBSFormatoFuncoes.GetDateFromString(objXmlNos.Item(0).InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
                m_objDocumento.CamposUtil["CDU_DataAlteracaoJM"].Valor = modBSFormatoFuncoes.GetDateFromString(objXmlNos.Item(0).InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);

                //Datas de Carga/Descarga
                modBSFormatoFuncoes.PreencheDatasCargaDescargaDocumento(m_objErpBSO, m_objDocumento, "V", Convert.ToDateTime(m_objDocumento.DataDoc), Convert.ToDateTime(m_objDocumento.DataDoc));

                // Both validity dates are optional. Each one present adds its own special comment
                // line of type vdTLEComentarioAntesApos, so the document may hold zero, one or two
                // such lines before the items.
                objXmlNos = objXmlDoc.SelectNodes("/SalesReport/SalesReportHeader/ValidityDates/StartDate");
                if (objXmlNos.Count > 0)
                {
                    linhaDataValidade = "Data Inicial:" + DateTimeHelper.ToString(modBSFormatoFuncoes.GetDateFromString(objXmlNos.Item(0).InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000));
                    //Adiciona a linha no documento
                    m_objErpBSO.Vendas.Documentos.AdicionaLinhaEspecial((VndBE100.VndBEDocumentoVenda)m_objDocumento, BasBE100.BasBETiposGcp.vdTipoLinhaEspecial.vdTLEComentarioAntesApos, 0, linhaDataValidade);
                }

                objXmlNos = objXmlDoc.SelectNodes("/SalesReport/SalesReportHeader/ValidityDates/EndDate");
                if (objXmlNos.Count > 0)
                {
                    linhaDataValidade = "Data Final:" + DateTimeHelper.ToString(modBSFormatoFuncoes.GetDateFromString(objXmlNos.Item(0).InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000));
                    //Adiciona a linha no documento
                    m_objErpBSO.Vendas.Documentos.AdicionaLinhaEspecial((VndBE100.VndBEDocumentoVenda)m_objDocumento, BasBE100.BasBETiposGcp.vdTipoLinhaEspecial.vdTLEComentarioAntesApos, 0, linhaDataValidade);
                }

                // The seller's party identifier goes into CDU_CodigoLocalizacao; when it is
                // absent, the field keeps whatever value it already had.
                objXmlNos = objXmlDoc.SelectNodes("/SalesReport/SalesReportHeader/SalesReportParty/SellerParty/Party/PartyID/Identifier/Ident");
                if (objXmlNos.Count > 0)
                {
                    m_objDocumento.CamposUtil["CDU_CodigoLocalizacao"].Valor = objXmlNos.Item(0).InnerText;
                }



                // The item lines follow the validity-date comment lines already on the document.
                iNumLinha = Convert.ToInt32(m_objDocumento.Linhas.NumItens);





                objXmlItens = objXmlDoc.SelectNodes("/SalesReport/SalesReportDetail/ListOfItemDetail/ItemDetail");
                for (int i = 0; i <= (objXmlItens.Count - 1); i++)
                {
                    iNumLinha = iNumLinha + 1;
                    // Per-item values are reset so that nothing carries over from the previous
                    // ItemDetail.
                    stArtigo = "";
                    qtd = 0;
                    stRefCli = "";
                    stRefFor = "";
                    objXmlItem = objXmlItens.Item(i);

                    // The buyer's part number and the standard product identifier are both
                    // optional and stay "" when absent.
                    objXmlNos = objXmlItem.SelectNodes("BaseItemDetail/ItemIdentifiers/PartNumbers/BuyerPartNumber/PartNum/PartID");
                    if (objXmlNos.Count > 0)
                    {
                        stRefCli = objXmlNos.Item(0).InnerText;
                    }
                    objXmlNos = objXmlItem.SelectNodes("BaseItemDetail/ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier");
                    if (objXmlNos.Count > 0)
                    {
                        stRefFor = objXmlNos.Item(0).InnerText;
                    }

                    //PROCURA ARTIGO NA TABELA
                    string stModulo = "eTrans";

                    // The entity's eTrans attribute B2BUtilArtigosParceiro is read on each item
                    // and converted with FBool. It is then passed to the article lookup.
                    bLinhaTemRefCli = m_objErpBSO.DSO.Plat.Utils.FBool(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO,
                                                                                                   ref stModulo,
                                                                                                   Convert.ToString(m_objDocumento.TipoEntidade),
                                                                                                   Convert.ToString(m_objDocumento.Entidade),
                                                                                                   "B2BUtilArtigosParceiro")
                                                                                                   );

                    stArtigo2 = "";
                    // Returns the ERP article code, with stRefFor and stLinhaErro passed by
                    // reference. An empty result skips the item entirely: no line is added and the
                    // index is resynchronised below.
                    stArtigo = DaArtigoAssociado(stRefCli, ref stArtigo2, ref stRefFor, bLinhaTemRefCli, ref stLinhaErro,
                                                 Convert.ToString(m_objDocumento.TipoEntidade),
                                                 Convert.ToString(m_objDocumento.Entidade));

                    if (Strings.Len(stArtigo) > 0)
                    {
                        objXmlNos = objXmlItem.SelectNodes("BaseItemDetail/TotalQuantity/Quantity/QuantityValue");
                        if (objXmlNos.Count > 0)
                        {
                            // QuantityValue is optional; when it is absent, qtd stays 0.
                            // double.Parse uses the current culture on the text returned by
                            // DaXmlValor.
                            qtd = double.Parse(modBSFormatoFuncoes.DaXmlValor(objXmlNos.Item(0).InnerText));
                        }

                        objXmlNos = objXmlItem.SelectNodes("BaseItemDetail/TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded");
                        string stUnidade = "";
                        // The XML unit code is mapped to an ERP unit. An empty mapping stops the
                        // whole document with exception 3000, whose message includes the unmapped
                        // code.
                        stUnidade = m_MapUnidades.DaUnidadePRI(objXmlNos.Item(0).InnerText);

                        if (Strings.Len(stUnidade) == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoORDER", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13966, "GCP"), objXmlNos.Item(0).InnerText));
                        }

                        //Preco da Linha do documento
                        objXmlNos = objXmlItem.SelectNodes("PricingDetail/ListOfPrice/Price/UnitPrice/UnitPriceValue");
                        // A missing unit price gives a price of 0.
                        PvpOrigem = objXmlNos.Count > 0 ? double.Parse(modBSFormatoFuncoes.DaXmlValor(objXmlNos.Item(0).InnerText)) : 0;
                        Pvp = PvpOrigem;

                        string stLote = "";
                        string stnumserie = "";

                        // qtd, stLote and stnumserie are passed by reference. The values set on
                        // the line afterwards are the ones qtd holds once this call returns.
                        m_objErpBSO.Vendas.Documentos.AdicionaLinha((VndBE100.VndBEDocumentoVenda)m_objDocumento, stArtigo, ref qtd, ref stLote, ref stnumserie, Pvp, -1, "", 1, 1, 1);

                        // User-defined fields are initialised on the new line before Quantidade,
                        // Unidade and the other values are written. This keeps the initialisation
                        // from being applied after them.
                        modBSFormatoFuncoes.InitCDUs(m_objErpBSO, m_objDocumento.Linhas.GetEdita(iNumLinha), "V", Convert.ToString(m_objDocumento.Tipodoc), false);


                        //Preenche dados linha CDU

                        m_objDocumento.Linhas.GetEdita(iNumLinha).Quantidade = qtd;
                        m_objDocumento.Linhas.GetEdita(iNumLinha).Unidade = stUnidade;

                        //definir num "ordem"
                        objXmlNos = objXmlItem.SelectNodes("BaseItemDetail/LineItemNum/BuyerLineItemNum");
                        // The buyer line number is parsed as a double, then converted with
                        // rounding to the nearest integer (ties go to even). For example, "12"
                        // gives 12 and "2.5" gives 2.
                        m_objDocumento.Linhas.GetEdita(iNumLinha).B2BNumLinhaOrig = Convert.ToInt32(double.Parse(objXmlNos.Item(0).InnerText));

                        // bIgnora is reset for each item. It can only become true when the
                        // entity's list defines CDU_IgnoraDescArtB2B, and only for entity types
                        // "C" and "O"; every other type keeps the XML description path.
                        bIgnora = false;

                        if (Convert.ToString(m_objDocumento.TipoEntidade) == "C")
                        {
                            if (m_objErpBSO.Base.Clientes.DaDefCamposUtil().Existe("CDU_IgnoraDescArtB2B"))
                            {
                                bIgnora =
                                    UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<bool>(
                                        m_objErpBSO.Base.Clientes.DaValorAtributo(
                                            Convert.ToString(m_objDocumento.Entidade),
                                            "CDU_IgnoraDescArtB2B"));
                            }

                        }
                        else
                        {

                            // For other third parties, the attribute lookup also takes the entity
                            // type, unlike the customer lookup.
                            if (Convert.ToString(m_objDocumento.TipoEntidade) == "O")
                            {
                                if (m_objErpBSO.Base.OutrosTerceiros.DaDefCamposUtil().Existe("CDU_IgnoraDescArtB2B"))
                                {
                                    bIgnora =
                                        UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<bool>(
                                            m_objErpBSO.Base.OutrosTerceiros.DaValorAtributo(
                                                Convert.ToString(m_objDocumento.Entidade),
                                                Convert.ToString(m_objDocumento.TipoEntidade),
                                                "CDU_IgnoraDescArtB2B"));
                                }
                            }
                        }

                        // When bIgnora is true, the description is the article's description in
                        // the entity's language. Otherwise, the XML ItemDescription is used,
                        // falling back to that same article description when the XML has none.
                        if (bIgnora)
                        {
                            m_objDocumento.Linhas.GetEdita(iNumLinha).Descricao = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue(modBSFormatoFuncoes.DaDescricaoArtigoIdioma(m_objErpBSO, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), stArtigo));
                        }
                        else
                        {
                            objXmlNos = objXmlItem.SelectNodes("BaseItemDetail/ItemIdentifiers/ItemDescription");
                            if (objXmlNos.Count > 0)
                            {
                                m_objDocumento.Linhas.GetEdita(iNumLinha).Descricao = objXmlNos.Item(0).InnerText;
                            }
                            else
                            {
                                m_objDocumento.Linhas.GetEdita(iNumLinha).Descricao = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue(modBSFormatoFuncoes.DaDescricaoArtigoIdioma(m_objErpBSO, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), stArtigo));
                            }
                        }

                        // FactorConv is forced to 0, and the line takes its operation type from
                        // the document header.
                        m_objDocumento.Linhas.GetEdita(iNumLinha).FactorConv = 0;
                        m_objDocumento.Linhas.GetEdita(iNumLinha).TipoOperacao = m_objDocumento.TipoOperacao;

                    }

                    iNumLinha = Convert.ToInt32(m_objDocumento.Linhas.NumItens);

                }

                //Recalcular Documento de Venda
                m_objErpBSO.Vendas.Documentos.CalculaValoresTotais((VndBE100.VndBEDocumentoVenda)m_objDocumento);

                // Raised only after totals are calculated, so the exception carries the errors
                // gathered from every item in a single message.
                if (Strings.Len(stLinhaErro) > 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiDocumentoORDER", stLinhaErro);
                }

                // Drops the XML node references once the document is built.
                objXmlNos = null;
                objXmlItens = null;
                objXmlItem = null;

            }
            catch
            {
                // Rethrows the caught exception unchanged, keeping its original stack trace.
                throw;
            }
        }


    }
}
