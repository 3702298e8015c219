/*
 * Builds an Advance Shipment Notice XML for the current sales document (m_objDocumento) by loading
 * an ASN header template from the instance configuration folder and filling it from the document,
 * the company context and the entity's records. Each header field is found by an absolute XPath,
 * and a missing node or a missing required value raises an ExpectedException. For each qualifying
 * document line, a separate line template is loaded, filled, imported into the header document and
 * appended under ListOfASNItemDetail; the count of appended lines is written to the summary. Every
 * exception is caught at the end and turned into a false result with its message in strErros.
 */
using System;
using System.Xml;                    // XMLDocument

using Primavera.Platform.Collections;
using ErpBS100;
using StdBE100;
using StdPlatBS100;
using CmpBE100;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {
        /// <summary>
        /// Fills the caller's objXmlDoc in place and returns true on success; on any failure it
        /// returns false with the exception message in strErros, and objXmlDoc may already be
        /// loaded and partly filled. It relies on m_objErpBSO, m_objDocumento (a sales document
        /// with Linhas) and m_MapUnidades being set before the call.
        /// </summary>
        private bool ConstroiXmlASN(XmlDocument objXmlDoc, ref string strErros)
        {
            // Result flag, set to true only after the summary line count is written, so a throw at
            // any earlier step leaves it false.
            bool ConstroiXmlASN = false;
            XmlDocument objXmlDoc2 = null;
            XmlNodeList objXMLList = null;
            XmlNodeList objXMLList2 = null;
            VndBE100.VndBELinhaDocumentoVenda objLinhaVenda = null;
            int iTipoDoc = 0;
            string sValor = "";
            string sGLN = "";
            string sGLNEntrega = "";
            string sLote = "";
            string sFormato = "";
            string sUnidade = "";
            DateTime dValidadeLote = default(DateTime);
            StdBE100.StdBECampos dadosDoArtigo = null;
            // Counts only the lines actually appended to the XML (lines with article "IEC" and
            // comment lines are skipped), and this count, not Linhas.NumItens, becomes
            // NumberOfLines.
            int iNumLinhasNorm = 0;
            string sUnidadeBase = "";
            // Read from the entity's eTrans communication settings; when true, a partner-specific
            // barcode from ArtigosClientes may replace the article's own barcode.
            bool bUtilArtigosParceiro = false;
            string sEntidadeParceiro = "";
            string sCodBarrasEntidade = "";
            // True when B2BEntidadeUNIntegracao has an entry for this entity type, entity and
            // article; it switches quantity, unit and conversion factor to the line's CDU_
            // alternative fields.
            bool bUnidadeAlternativa = false;
            double dQuantidadeAlt = 0;
            double dFactorAlt = 0;


            try
            {
                // Cleared first so a successful call never hands back text from a previous
                // failure.
                strErros = "";

                ConstroiXmlASN = false;

                // Ler o ficheiro XML
                try
                {
                    // The template path is the instance configuration folder from the registry
                    // plus TTE\ASN.Template.xml; any load error (missing file, bad XML) is
                    // replaced by a localized ExpectedException, so the original exception text is
                    // not passed on.
                    objXmlDoc.Load(m_objErpBSO.DSO.Plat.RegistryPrimavera.DaPercursoConfigEx(m_objErpBSO.Contexto.Instancia) + @"TTE\ASN.Template.xml");
                }
                catch (System.Exception)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13865, "GCP")); // "Erro a ler ficheiro de dados !"
                }

                // Preenche Número do ASN
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNNumber/Reference/RefNum");
                // Every header field below follows this pattern: find the node by absolute XPath,
                // throw if the template lacks it, otherwise overwrite the first match's InnerText.
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13866, "GCP")); // "[BSFormato Conversao] Erro a localizar 'ASN Number' !"
                }
                else
                {
                    objXMLList.Item(0).InnerText = modBSFormatoFuncoes.CodificaXmlDocumentoID(m_objErpBSO, m_objDocumento);
                }

                // Preenche Data do documento
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNIssueDate");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13867, "GCP")); // "Erro a localizar 'Data' !"
                }
                else
                {
                    // The issue date comes from the document date (DataDoc), while the RefDate
                    // further down is stamped with the current time of generation.
                    objXMLList.Item(0).InnerText = modBSFormatoFuncoes.GetStringFromDate(System.Convert.ToDateTime(m_objDocumento.DataDoc), modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
                }

                // Valida se a Referência do documento está preenchida
                if (Microsoft.VisualBasic.Strings.Len(Convert.ToString(m_objDocumento.Referencia)) == 0)
                {
                    // Raised before BuyerOrderNumber is touched because the document's Referencia
                    // is copied there as the customer's order number, and an empty value is
                    // refused.
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13868, "GCP"));
                }

                // PreecheNúmero Encomenda do Cliente (PDAcli)
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNOrderNumber/BuyerOrderNumber");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13869, "GCP")); // "Erro a localizar 'PDAcli' !"
                }
                else
                {
                    objXMLList.Item(0).InnerText = Convert.ToString(m_objDocumento.Referencia);
                }

                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNReferences/OtherASNReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefNum");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13870, "GCP"));
                }
                else
                {
                    // This secondary reference carries the document ID passed through FormataGUID.
                    objXMLList.Item(0).InnerText = modBSFormatoFuncoes.FormataGUID(Convert.ToString(m_objDocumento.ID));
                }

                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNReferences/OtherASNReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefDate");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13871, "GCP"));
                }
                else
                {
                    // Uses DateTime.Now, so two runs for the same document give different RefDate
                    // values.
                    objXMLList.Item(0).InnerText = modBSFormatoFuncoes.GetStringFromDate(System.DateTime.Now, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
                }

                // Preenche Tipo do Documento (Guia de remessa ou Fatura)
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNType/ASNTypeCodedOther");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13872, "GCP"));
                }
                else
                {
                    // The document type is read from the sales document table (TabVendas)
                    // attribute TipoDocumento for this Tipodoc, not from the document itself.
                    iTipoDoc = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<int>(m_objErpBSO.Vendas.TabVendas.DaValorAtributo(Convert.ToString(m_objDocumento.Tipodoc), "TipoDocumento"));
                    // Only two document kinds are accepted: a transport document gives
                    // "DeliveryNote", a financial document gives "Invoice", and any other type
                    // aborts the whole build through the default branch.
                    switch (iTipoDoc)
                    {
                        case (int)TTEConstantes.GCPTipoDocumento.gcpdocStk_Transporte: // Guia de remessa
                            {
                                objXMLList.Item(0).InnerText = "DeliveryNote";
                                break;
                            }

                        case (int)TTEConstantes.GCPTipoDocumento.GCPdocfinanceiro: // Fatura
                            {
                                objXMLList.Item(0).InnerText = "Invoice";
                                break;
                            }
                        default:
                            {
                                throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13873, "GCP")); // "O documento a enviar não é válido !"
                            }
                    }
                }

                // Preenche Data de Descarga
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNDates/DeliveryDate");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13874, "GCP")); // "Erro a localizar 'Delivery Date' !"
                }
                else
                {
                    // An unloading date equal to the OLE Automation zero date is treated as not
                    // filled in, and the build stops instead of emitting that value.
                    if (m_objDocumento.DataHoraDescarga == System.DateTime.FromOADate(0d))
                    {
                        throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13875, "GCP")); // "Erro a localizar 'Data e hora de descarga' !"

                    }
                    else
                    {
                        // The text is produced by PreencheDatasCargaDescargaXML for sales ("V")
                        // and the Delivery date type rather than by formatting DataHoraDescarga
                        // directly here.
                        objXMLList.Item(0).InnerText = modBSFormatoFuncoes.PreencheDatasCargaDescargaXML(m_objErpBSO, m_objDocumento, "V", modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000, modBSFormatoFuncoes.enuXMLDateType.Delivery);
                    }
                }

                // Código GLN da entidade do documento
                if (Convert.ToString(m_objDocumento.TipoEntidade) == "C")
                {
                    // For a customer ("C") the GLN comes from the customer record; for "O" or "D"
                    // it comes from OutrosTerceiros with the entity type; for any other entity
                    // type sGLN stays empty and the check below throws.
                    sGLN = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Clientes.DaValorAtributo(Convert.ToString(m_objDocumento.Entidade), "CodigoGLN"));
                }
                else
                {
                    if (Convert.ToString(m_objDocumento.TipoEntidade) == "O" || Convert.ToString(m_objDocumento.TipoEntidade) == "D")
                    {
                        sGLN = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.OutrosTerceiros.DaValorAtributo(Convert.ToString(m_objDocumento.Entidade), Convert.ToString(m_objDocumento.TipoEntidade), "CodigoGLN"));
                    }
                }

                if (Microsoft.VisualBasic.Strings.Len(sGLN) == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13876, "GCP"), m_objDocumento.Entidade)); // "Código GLN não preenchido na entidade '" + m_objDocumento.Entidade + "' !"
                }

                // Preenche o Código GLN do comprador
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/BuyerParty/Party/PartyID/Identifier/Ident");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13877, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = sGLN;
                }

                // sGLN is reused for the seller, so it is cleared after the buyer GLN has been
                // written.
                sGLN = "";

                // Preencher campos do emitente em SellerParty:
                //    - Código GLN do emitente = Instalação Comercial (varchar(13) NULL)
                sGLN = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_CodigoLocalizacao"].Valor);

                // The document's CDU_CodigoLocalizacao takes priority; only when it is empty is
                // the company GLN from the context used, and if both are empty the build stops
                // with the company code in the message.
                if (Microsoft.VisualBasic.Strings.Len(sGLN) == 0)
                {
                    // Caso este campo utilizador não seja preenchido pelo utilizador no documento,
                    // assumir Código GLN do emitente (ERP)
                    sGLN = m_objErpBSO.Contexto.CodigoGLN;
                }

                if (Microsoft.VisualBasic.Strings.Len(sGLN) == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13878, "GCP"), m_objErpBSO.Contexto.CodEmp  // "Código GLN não preenchido para a empresa (&1) !"
                    ));
                }

                // Preenche o Código GLN
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/SellerParty/Party/PartyID/Identifier/Ident");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13879, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = sGLN;
                }

                //    - Designação do emitente = Nome da empresa
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/SellerParty/Party/NameAddress/Name1");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13880, "GCP"));
                }
                else
                {
                    // Seller name, street, postal code and city all come from the current company
                    // context, not from the document.
                    objXMLList.Item(0).InnerText = m_objErpBSO.Contexto.IDNome;
                }

                //    - Morada = Morada da empresa
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/SellerParty/Party/NameAddress/Street");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13881, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = m_objErpBSO.Contexto.IDMorada;
                }

                //    - Código Postal = Código postal da empresa
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/SellerParty/Party/NameAddress/PostalCode");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13882, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = m_objErpBSO.Contexto.IDCodPostal;
                }

                //    - Localidade = Localidade do código postal da empresa
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/SellerParty/Party/NameAddress/City");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13883, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = m_objErpBSO.Contexto.IDCodPostalLocal;
                }


                // Preencher campos do Local de Entrega
                // Código GLN de Entrega = Campo personalizado do documento
                sGLNEntrega = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_CodJMLocalEntrega"].Valor);

                // The ship-to GLN is the only delivery field checked for content; name, street,
                // postal code and city below are copied from their CDU_ fields even when empty.
                if (Microsoft.VisualBasic.Strings.Len(sGLNEntrega) == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13884, "GCP")); // "Erro a não foi preenchido 'Código Local de Entrega' !"
                }

                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/ShipToParty/Party/PartyID/Identifier/Ident");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13885, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = sGLNEntrega;
                }

                //    - Designação de Entrega = Campo personalizado do documento
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/ShipToParty/Party/NameAddress/Name1");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13886, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_NomeEntrega"].Valor);
                }

                //    - Morada do Local de Entrega = Campo personalizado do documento
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/ShipToParty/Party/NameAddress/Street");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13887, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_MoradaEntrega"].Valor);
                }

                //    - Código Postal de Entrega = Campo personalizado do documento
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/ShipToParty/Party/NameAddress/PostalCode");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13888, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_CodPostalEntrega"].Valor);
                }

                //    - Localidade de Entrega = Campo personalizado do documento
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNHeader/ASNParty/OrderParty/ShipToParty/Party/NameAddress/City");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13889, "GCP"));
                }
                else
                {
                    objXMLList.Item(0).InnerText = m_objErpBSO.DSO.Plat.Utils.FStr(m_objDocumento.CamposUtil["CDU_LocalCodPostalEntrega"].Valor);
                }

                // The list node is checked once before the loop because each filled line is
                // appended to its first match.
                objXMLList2 = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNDetail/ListOfASNItemDetail");
                if (objXMLList2.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13890, "GCP"));
                }
                // Lines are read 1-based, from 1 to NumItens inclusive, through GetEdita.
                iNumLinhasNorm = 0;
                // Preencher lista de items (linhas de documento)
                for (int i = 1; i <= Convert.ToDouble(m_objDocumento.Linhas.NumItens); i++)
                {
                    objLinhaVenda = (VndBE100.VndBELinhaDocumentoVenda)m_objDocumento.Linhas.GetEdita(i);

                    // Lines whose article is "IEC" and both comment line types are left out of the
                    // XML and of the line count.
                    if ((objLinhaVenda.Artigo != "IEC" && objLinhaVenda.TipoLinha != TTEConstantes.LINHA_COMENTARIO && objLinhaVenda.TipoLinha != TTEConstantes.LINHA_COMENTARIO_ARTIGO))
                    {
                        iNumLinhasNorm = iNumLinhasNorm + 1;

                        // Ler o ficheiro XML
                        objXmlDoc2 = null;
                        // A fresh XmlDocument is loaded for every line because the template is
                        // overwritten and may have nodes removed (the lot block), so reusing one
                        // instance would carry one line's data into the next.
                        objXmlDoc2 = new XmlDocument();
                        try
                        {
                            objXmlDoc2.Load(m_objErpBSO.DSO.Plat.RegistryPrimavera.DaPercursoConfigEx(m_objErpBSO.Contexto.Instancia) + @"TTE\ASN.Line.Template.xml");
                        }
                        catch (System.Exception)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13891, "GCP")); // "Erro a lêr ficheiro de dados !"
                        }

                        // Preencher Referência da Linha
                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/LineItemNum/BuyerLineItemNum");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13892, "GCP"));
                        }
                        // B2BNumLinhaOrig must be non-zero; it is written as the buyer's line
                        // number, and a zero value aborts the build.
                        if (objLinhaVenda.B2BNumLinhaOrig == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13893, "GCP"));
                        }
                        else
                        {
                            objXMLList.Item(0).InnerText = Convert.ToString(objLinhaVenda.B2BNumLinhaOrig);
                        }

                        // Preencher Referência do Artigo
                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ItemIdentifiers/PartNumbers/SellerPartNumber/PartNum/PartID");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13894, "GCP"));
                        }
                        else
                        {
                            objXMLList.Item(0).InnerText = objLinhaVenda.Artigo;
                        }

                        // Código de barras e Unidade Base do Artigo
                        dadosDoArtigo = m_objErpBSO.Base.Artigos.DaValorAtributos(objLinhaVenda.Artigo, "CodBarras", "UnidadeBase");

                        // A null result means the article code was not found, and the build stops
                        // naming that article.
                        if (dadosDoArtigo == null)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13896, "GCP"),
                                objLinhaVenda.Artigo)); // "O artigo '" & objLinhaVenda.Artigo & "' não existe na base de dados !"
                        }

                        // Null is turned into an empty string so later comparisons and unit
                        // lookups work on a string; an empty base unit later fails the package
                        // unit check.
                        sUnidadeBase = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(dadosDoArtigo["UnidadeBase"].Valor) ?? "";

                        // Preencher código de barras
                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13895, "GCP"));
                        }
                        else
                        {
                            // sValor is refreshed here for every line before any partner override,
                            // so a previous line's barcode never leaks into this one.
                            sValor = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(dadosDoArtigo["CodBarras"].Valor) ?? "";
                        }

                        // Verifica se a entidade utiliza os códigos de barras dos artigos do parceiro
                        sFormato = "eTrans";
                        // sFormato is passed by reference, so it is set again before each call in
                        // case the callee changes it.
                        bUtilArtigosParceiro = m_objErpBSO.DSO.Plat.Utils.FBool(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref sFormato, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BUtilArtigosParceiro"));
                        // Partner barcode resolution: the partner entity defaults to the document
                        // entity when B2BArtigosParceiro is empty, and CDU_CodBarrasEntidade for
                        // (article, partner) replaces the article barcode when present. Example:
                        // entity C1 with no partner set and no partner barcode but an article
                        // barcode keeps the article barcode; if the article barcode is empty too,
                        // the build stops with message 135, or 136 when the partner differs from
                        // C1.
                        if (bUtilArtigosParceiro)
                        {
                            sFormato = "eTrans";
                            sEntidadeParceiro = m_objErpBSO.DSO.Plat.Utils.FStr(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref sFormato, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BArtigosParceiro"));
                            if (Microsoft.VisualBasic.Strings.Len(sEntidadeParceiro) == 0)
                            {
                                sEntidadeParceiro = Convert.ToString(m_objDocumento.Entidade);
                            }

                            sCodBarrasEntidade = m_objErpBSO.DSO.Plat.Utils.FStr(m_objErpBSO.Base.ArtigosClientes.DaValorAtributo(objLinhaVenda.Artigo, sEntidadeParceiro, "CDU_CodBarrasEntidade"));
                            if (Microsoft.VisualBasic.Strings.Len(sCodBarrasEntidade) == 0)
                            {
                                if (Microsoft.VisualBasic.Strings.Len(sValor) == 0)
                                {
                                    if (sEntidadeParceiro == Convert.ToString(m_objDocumento.Entidade))
                                    {
                                        throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(135, "TTE"), m_objDocumento.Entidade, objLinhaVenda.Artigo));
                                    }
                                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(136, "TTE"), m_objDocumento.Entidade, sEntidadeParceiro, objLinhaVenda.Artigo));
                                }
                            }
                            else
                            {
                                sValor = sCodBarrasEntidade;
                            }
                        }

                        // Catches the case where partner barcodes are not used and the article has
                        // no barcode.
                        if (Microsoft.VisualBasic.Strings.Len(sValor) == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13932, "GCP"),
                                objLinhaVenda.Artigo));
                        }
                        // objXMLList still points at the ProductIdentifier node selected before
                        // the partner lookup, so the resolved barcode is written there.
                        objXMLList.Item(0).InnerText = sValor;

                        // Verifica se o artigo usa unidade alternativa para a entidade
                        bUnidadeAlternativa = m_objErpBSO.TransaccoesElectronicas.B2BEntidadeUNIntegracao.Existe(Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), objLinhaVenda.Artigo);

                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ItemIdentifiers/ItemDescription");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13897, "GCP"));
                        }
                        else
                        {
                            objXMLList.Item(0).InnerText = objLinhaVenda.Descricao;
                        }

                        // Enviar informação referente à quantidade
                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/TotalQuantity/Quantity/QuantityValue");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13898, "GCP"));
                        }
                        else
                        {
                            // With an alternative unit the quantity sent is the line's
                            // CDU_QuantidadeAlternativa; otherwise it is the line quantity in the
                            // line unit.
                            if (bUnidadeAlternativa)
                            {
                                dQuantidadeAlt = m_objErpBSO.DSO.Plat.Utils.FDbl(objLinhaVenda.CamposUtil["CDU_QuantidadeAlternativa"].Valor);
                            }
                            else
                            {
                                dQuantidadeAlt = objLinhaVenda.Quantidade;
                            }
                            objXMLList.Item(0).InnerText = modBSFormatoFuncoes.FormataValor(dQuantidadeAlt, 3);
                        }

                        // Unidade da quantidade
                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13899, "GCP"));
                        }
                        else
                        {
                            if (bUnidadeAlternativa)
                            {
                                // Both paths translate the ERP unit into the partner's code
                                // through m_MapUnidades.DaUnidadeJM; an empty translation stops
                                // the build, and the message names the line's unit.
                                sUnidade = m_MapUnidades.DaUnidadeJM(m_objErpBSO.DSO.Plat.Utils.FStr(objLinhaVenda.CamposUtil["CDU_UnidadeAlternativa"].Valor));
                            }
                            else
                            {
                                sUnidade = m_MapUnidades.DaUnidadeJM(objLinhaVenda.Unidade);
                            }
                            if (Microsoft.VisualBasic.Strings.Len(sUnidade) == 0)
                            {
                                throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13900, "GCP"),
                                    objLinhaVenda.Unidade));
                            }
                            objXMLList.Item(0).InnerText = sUnidade;
                        }

                        // Preencher QuantidaUnidadeEmbalagem e Unidade da Embalagem
                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ListOfQuantityCoded/QuantityCoded/QuantityValue");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13901, "GCP"));
                        }
                        else
                        {
                            // The packaging quantity is CDU_QuantEmbalagens when it is non-zero,
                            // otherwise the line quantity, so a line with no packaging data
                            // repeats its quantity here.
                            if (m_objErpBSO.DSO.Plat.Utils.FDbl(objLinhaVenda.CamposUtil["CDU_QuantEmbalagens"].Valor) != 0)
                            {
                                objXMLList.Item(0).InnerText = modBSFormatoFuncoes.FormataValor((m_objErpBSO.DSO.Plat.Utils.FDbl(objLinhaVenda.CamposUtil["CDU_QuantEmbalagens"].Valor)), 3);
                            }
                            else
                            {
                                objXMLList.Item(0).InnerText = modBSFormatoFuncoes.FormataValor(objLinhaVenda.Quantidade, 3);
                            }
                        }

                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ListOfQuantityCoded/QuantityCoded/UnitOfMeasurement/UOMCoded");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13902, "GCP"));
                        }
                        else
                        {
                            // A non-empty CDU_UMQuantEmbalagens is written as it stands, without
                            // passing through m_MapUnidades; only the fallback, the line unit, is
                            // translated.
                            if (Microsoft.VisualBasic.Strings.Len(m_objErpBSO.DSO.Plat.Utils.FStr(objLinhaVenda.CamposUtil["CDU_UMQuantEmbalagens"].Valor)) > 0)
                            {
                                sUnidade = m_objErpBSO.DSO.Plat.Utils.FStr(objLinhaVenda.CamposUtil["CDU_UMQuantEmbalagens"].Valor);
                            }
                            else
                            {
                                sUnidade = m_MapUnidades.DaUnidadeJM(objLinhaVenda.Unidade);
                            }

                            if (Microsoft.VisualBasic.Strings.Len(sUnidade) == 0)
                            {
                                throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13900, "GCP"),
                                    sUnidadeBase));
                            }
                            objXMLList.Item(0).InnerText = sUnidade;
                        }

                        // Preencher Lote das linhas
                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ListOfItemReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefNum");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13903, "GCP"));
                        }
                        else
                        {
                            // The lot reference is kept only for lines that carry a lot; the
                            // expiry date is then read from ArtigosLotes for this article and lot.
                            sLote = Convert.ToString(objLinhaVenda.Lote);
                            if (Microsoft.VisualBasic.Strings.Len(sLote) > 0)
                            {
                                objXMLList.Item(0).InnerText = sLote;

                                // Data validade do lote
                                dValidadeLote = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<System.DateTime>(m_objErpBSO.Inventario.ArtigosLotes.DaValorAtributo(objLinhaVenda.Artigo, sLote, "Validade"));
                                objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ListOfItemReferences/ListOfReferenceCoded/ReferenceCoded/PrimaryReference/Reference/RefDate");
                                if (objXMLList.Count == 0)
                                {
                                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13904, "GCP"));
                                }
                                else
                                {
                                    objXMLList.Item(0).InnerText = modBSFormatoFuncoes.GetStringFromDate(dValidadeLote, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
                                }
                            }
                            else
                            {
                                //Remover a Reference Lote quando a linha não é de lote
                                objXMLList.Item(0).ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.RemoveChild(objXMLList.Item(0).ParentNode.ParentNode.ParentNode.ParentNode.ParentNode);


                            }
                        }
                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ReferenceToPackage/ItemPackagingReference/PackageReference/Quantity/QuantityValue");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13905, "GCP"));
                        }
                        else
                        {
                            // Factor de conversão da unidade da linha para a unidade base
                            if (bUnidadeAlternativa)
                            {
                                // With an alternative unit, the factor is line quantity over
                                // alternative quantity; for example 12 units sent as 2 alternative
                                // units gives 12 / 2 = 6.
                                dFactorAlt = objLinhaVenda.Quantidade / m_objErpBSO.DSO.Plat.Utils.FDbl(objLinhaVenda.CamposUtil["CDU_QuantidadeAlternativa"].Valor);
                            }
                            else
                            {
                                // Without an alternative unit, the factor is 1 when the line
                                // already uses the base unit; otherwise it comes from the
                                // article's conversion between the base unit and the line unit.
                                if (objLinhaVenda.Unidade == sUnidadeBase)
                                {
                                    dFactorAlt = 1;
                                }
                                else
                                {
                                    dFactorAlt = m_objErpBSO.Base.Artigos.DaFactorConversao(objLinhaVenda.Artigo, sUnidadeBase, objLinhaVenda.Unidade);
                                }
                            }

                            // The factor is formatted with the same FormataValor precision as the
                            // quantities.
                            objXMLList.Item(0).InnerText = modBSFormatoFuncoes.FormataValor((dFactorAlt), 3);
                        }

                        objXMLList = objXmlDoc2.SelectNodes(@"ASNItemDetail/ASNBaseItemDetail/ReferenceToPackage/ItemPackagingReference/PackageReference/Quantity/UnitOfMeasurement/UOMCoded");
                        if (objXMLList.Count == 0)
                        {
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13906, "GCP"));
                        }
                        else
                        {
                            // The package reference unit is always the article's base unit,
                            // translated through m_MapUnidades, matching the factor computed just
                            // above.
                            sUnidade = m_MapUnidades.DaUnidadeJM(sUnidadeBase);
                            if (Microsoft.VisualBasic.Strings.Len(sUnidade) == 0)
                            {
                                throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13900, "GCP"),
                                    sUnidadeBase));
                            }
                            objXMLList.Item(0).InnerText = sUnidade;
                        }

                        // Acrescentar a linha à lista de linhas do documento
                        XmlNode LinhaNode; //Node to be added
                        // ImportNode is needed because a node created by objXmlDoc2 belongs to
                        // that document and cannot be appended to the header document directly;
                        // the true argument copies the whole line subtree.
                        LinhaNode = objXMLList2.Item(0).OwnerDocument.ImportNode(objXmlDoc2.DocumentElement, true);
                        // Lines are appended in document order, so the XML keeps the order of the
                        // qualifying document lines.
                        objXMLList2.Item(0).AppendChild(LinhaNode);
                    }
                }

                // Preenche Número de Items (linhas) do documento
                objXMLList = objXmlDoc.SelectNodes(@"/AdvanceShipmentNotice/ASNSummary/NumberOfLines");
                if (objXMLList.Count == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_ConstroiXmlASN", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13907, "GCP")); // "Erro a localizar 'Number of lines' !"
                }
                else
                {
                    // Written after the loop from the counter, so skipped IEC and comment lines
                    // are not counted.
                    objXMLList.Item(0).InnerText = Convert.ToString(iNumLinhasNorm);
                }

                // Libertar objetos
                objXmlDoc2 = null;
                objXMLList = null;
                objXMLList2 = null;
                objLinhaVenda = null;
                dadosDoArtigo = null;
                // Reached only when every header field, every line and the summary were filled
                // without an exception.
                ConstroiXmlASN = true;
            }
            catch (System.Exception ex)
            {
                // Any exception, whether an ExpectedException from the checks above or an error
                // from the ERP calls, ends here, and only its message is passed back in strErros.
                ConstroiXmlASN = false;
                strErros = ex.Message;
                return ConstroiXmlASN;
            }
            return ConstroiXmlASN;
        }
    }
}
