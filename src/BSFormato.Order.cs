using System;
using System.Xml;
using Microsoft.VisualBasic;
using Primavera.Platform.Collections;
using Primavera.Platform.Exceptions;
using PrimaveraSupportNetSupport.PInvoke.SafeNative;
using UpgradeHelpers.Helpers;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {
        /// <summary>
        /// Fills the sales order in m_objDocumento from a partner's purchase order (B2B type 402):
        /// the order number, dates and delivery place, and one line per item. Items that match no
        /// article are all reported together after the last item.
        /// </summary>
        private void ConstroiDocumentoORDER(XmlDocument objXmlDoc)
        {
            string strErros = "";
            int intDadosTodos = 5;

            m_objErpBSO.Vendas.Documentos.PreencheDadosRelacionados((VndBE100.VndBEDocumentoVenda)m_objDocumento, ref intDadosTodos);
            //Documento é Encomenda?
            if (ReflectionHelper.GetPrimitiveValue<int>(m_objErpBSO.Vendas.TabVendas.DaValorAtributo(Convert.ToString(m_objDocumento.Tipodoc), "TipoDocumento")) != (int)TTEConstantes.GCPTipoDocumento.GCPdocEncomenda)
            {
                throw new ExpectedException(3000, "_ConstroiDocumentoORDER", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13967, "GCP"));
            }

            PreencheCabecalhoEncomenda(DaNoXml(objXmlDoc, "/Order/OrderHeader", 13960, "_ConstroiDocumentoORDER"), "_ConstroiDocumentoORDER");

            // An original order is change 0 of itself
            m_objDocumento.CamposUtil["CDU_NumeroAlteracaoJM"].Valor = "0";
            m_objDocumento.CamposUtil["CDU_OrdemAlteracaoJM"].Valor = 0;
            m_objDocumento.CamposUtil["CDU_DataAlteracaoJM"].Valor = m_objDocumento.DataDoc;

            m_ColNumLinha = new PrimaveraOrderedDictionary();
            foreach (XmlNode objXmlItem in objXmlDoc.SelectNodes("/Order/OrderDetail/ListOfItemDetail/ItemDetail"))
            {
                AdicionaLinhaEncomenda(objXmlItem, ref strErros, "_ConstroiDocumentoORDER");
            }
            if (Strings.Len(strErros) > 0)
            {
                throw new ExpectedException(3000, "_ConstroiDocumentoORDER", strErros);
            }
            m_objErpBSO.Vendas.Documentos.CalculaValoresTotais((VndBE100.VndBEDocumentoVenda)m_objDocumento);
        }

        /// <summary>
        /// Applies a partner's change to an order (B2B type 406) to the earlier order with the same
        /// type and reference, which becomes the document returned: lines kept, dropped, replaced or
        /// added by their change codes, and the change's number, sequence and date recorded. An
        /// order not found, or already partly transformed, cannot be changed.
        /// </summary>
        private void ConstroiDocumentoCHANGEORDER(XmlDocument objXmlDoc)
        {
            XmlNode objXmlCab = null;
            XmlNode objXmlItem = null;
            string strReferencia = "";
            string strIDAnterior = "";
            string strErros = "";
            int intNumLinha = 0;

            objXmlCab = DaNoXml(objXmlDoc, "/ChangeOrder/ChangeOrderHeader", 13960, "_ConstroiDocumentoCHANGEORDER");
            strReferencia = DaNoXml(objXmlCab, "OrderReference/Reference/RefNum", 13960, "_ConstroiDocumentoCHANGEORDER").InnerText;

            // Encomenda anterior
            DaDocAnterior(Convert.ToString(m_objDocumento.Tipodoc), strReferencia, ref strIDAnterior);
            if (Strings.Len(strIDAnterior) == 0)
            {
                throw new ExpectedException(3000, "_ConstroiDocumentoCHANGEORDER", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13964, "GCP"), strReferencia));
            }
            if (!ValidaTransformacoesDocAnterior(strIDAnterior))
            {
                throw new ExpectedException(3000, "_ConstroiDocumentoCHANGEORDER", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13965, "GCP"), strReferencia));
            }
            m_objDocumento = m_objErpBSO.Vendas.Documentos.EditaID(strIDAnterior);

            if (objXmlCab.SelectSingleNode("OrderHeaderChanges/OrderHeader") != null)
            {
                PreencheCabecalhoEncomenda(objXmlCab.SelectSingleNode("OrderHeaderChanges/OrderHeader"), "_ConstroiDocumentoCHANGEORDER");
            }

            // Número, ordem e data da alteração
            m_objDocumento.CamposUtil["CDU_NumeroAlteracaoJM"].Valor = DaNoXml(objXmlCab, "ChangeOrderNumber/BuyerChangeOrderNumber", 13960, "_ConstroiDocumentoCHANGEORDER").InnerText;
            m_objDocumento.CamposUtil["CDU_OrdemAlteracaoJM"].Valor = Convert.ToInt32(double.Parse(DaNoXml(objXmlCab, "ChangeOrderSequence", 13960, "_ConstroiDocumentoCHANGEORDER").InnerText));
            m_objDocumento.CamposUtil["CDU_DataAlteracaoJM"].Valor = modBSFormatoFuncoes.GetDateFromString(DaNoXml(objXmlCab, "ChangeOrderIssueDate", 13961, "_ConstroiDocumentoCHANGEORDER").InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);

            // The earlier order's line numbers are taken, so an added line gets a free one
            m_ColNumLinha = new PrimaveraOrderedDictionary();
            for (int i = 1; i <= Convert.ToInt32(m_objDocumento.Linhas.NumItens); i++)
            {
                intNumLinha = m_objDocumento.Linhas.GetEdita(i).B2BNumLinhaOrig;
                DaB2BNumLinhaOrig(ref intNumLinha);
            }

            foreach (XmlNode objXmlAlteracao in objXmlDoc.SelectNodes("/ChangeOrder/ChangeOrderDetail/ListOfChangeOrderItemDetail/ChangeOrderItemDetail"))
            {
                objXmlItem = objXmlAlteracao.SelectSingleNode("ItemDetailChanges/ItemDetail") ?? objXmlAlteracao.SelectSingleNode("OriginalItemDetail/ItemDetail");
                switch (DaTextoNo(objXmlAlteracao, "ItemDetailChangeCoded"))
                {
                    case BSConstantes.B2B_DETAIL_CHANGE_CODE_NO_ACTION:
                        break;
                    case BSConstantes.B2B_DETAIL_CHANGE_CODE_ITEM_DELETED:
                        RemoveLinhaEncomenda(objXmlItem);
                        break;
                    case BSConstantes.B2B_DETAIL_CHANGE_CODE_ITEM_CHANGED:
                        RemoveLinhaEncomenda(objXmlItem);
                        AdicionaLinhaEncomenda(objXmlItem, ref strErros, "_ConstroiDocumentoCHANGEORDER");
                        break;
                    case BSConstantes.B2B_DETAIL_CHANGE_CODE_NEW_ITEM:
                        AdicionaLinhaEncomenda(objXmlItem, ref strErros, "_ConstroiDocumentoCHANGEORDER");
                        break;
                    default:
                        throw new ExpectedException(3000, "_ConstroiDocumentoCHANGEORDER", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13968, "GCP"), DaTextoNo(objXmlAlteracao, "ItemDetailChangeCoded")));
                }
            }
            if (Strings.Len(strErros) > 0)
            {
                throw new ExpectedException(3000, "_ConstroiDocumentoCHANGEORDER", strErros);
            }
            m_objErpBSO.Vendas.Documentos.CalculaValoresTotais((VndBE100.VndBEDocumentoVenda)m_objDocumento);
        }

        /// <summary>
        /// The order header: the buyer's order number as reference, the order and requested delivery
        /// dates, and the delivery place.
        /// </summary>
        private void PreencheCabecalhoEncomenda(XmlNode objXmlCab, string strOrigem)
        {
            DateTime dtEntrega;

            m_objDocumento.Referencia = DaNoXml(objXmlCab, "OrderNumber/BuyerOrderNumber", 13960, strOrigem).InnerText;
            m_objDocumento.Requisicao = m_objDocumento.Referencia;
            m_objDocumento.DataDoc = modBSFormatoFuncoes.GetDateFromString(DaNoXml(objXmlCab, "OrderIssueDate", 13961, strOrigem).InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
            // Loading is the order date; unloading the requested delivery date, when the order has
            // one, else the one the document has, else the order date
            dtEntrega = m_objDocumento.DataHoraDescarga == DateTime.FromOADate(0) ? Convert.ToDateTime(m_objDocumento.DataDoc) : Convert.ToDateTime(m_objDocumento.DataHoraDescarga);
            if (objXmlCab.SelectSingleNode("OrderDates/RequestedDeliverByDate") != null)
            {
                dtEntrega = modBSFormatoFuncoes.GetDateFromString(objXmlCab.SelectSingleNode("OrderDates/RequestedDeliverByDate").InnerText, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);
            }
            modBSFormatoFuncoes.PreencheDatasCargaDescargaDocumento(m_objErpBSO, m_objDocumento, "V", Convert.ToDateTime(m_objDocumento.DataDoc), dtEntrega);

            // Local de entrega: each field only when the order has it
            foreach (string[] campo in new[] { new[] { "PartyID/Identifier/Ident", "CDU_CodJMLocalEntrega" }, new[] { "NameAddress/Name1", "CDU_NomeEntrega" }, new[] { "NameAddress/Street", "CDU_MoradaEntrega" }, new[] { "NameAddress/PostalCode", "CDU_CodPostalEntrega" }, new[] { "NameAddress/City", "CDU_LocalCodPostalEntrega" } })
            {
                if (objXmlCab.SelectSingleNode("OrderParty/ShipToParty/Party/" + campo[0]) != null)
                {
                    m_objDocumento.CamposUtil[campo[1]].Valor = objXmlCab.SelectSingleNode("OrderParty/ShipToParty/Party/" + campo[0]).InnerText;
                }
            }
        }

        /// <summary>
        /// Adds the line of one order item: the article its references match, quantity, unit and
        /// price, VAT by the entity's regime, the partner's line number kept unique, its note and
        /// packages. An item in the entity's alternative unit is converted to the article's base
        /// unit, keeping the alternative quantity, unit and factor on the line. An item that matches
        /// no article adds nothing and its reason goes to strErros.
        /// </summary>
        private void AdicionaLinhaEncomenda(XmlNode objXmlItem, ref string strErros, string strOrigem)
        {
            string strComprador = DaTextoNo(objXmlItem, "BaseItemDetail/ItemIdentifiers/PartNumbers/BuyerPartNumber/PartNum/PartID");
            string strVendedor = "";
            string strEAN = DaTextoNo(objXmlItem, "BaseItemDetail/ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier");
            string strModulo = "eTrans";
            string strArtigo = "";
            string strUOM = "";
            string strUnidade = "";
            string strUnidadeAlt = "";
            string strArmazem = "";
            string strLocalizacao = "";
            string strCodIva = "";
            double dblQuantidade = 0;
            double dblQuantidadeAlt = 0;
            double dblFactor = 0;
            double dblPreco = 0;
            double dblTaxaIva = 0;
            int intNumLinha = 0;
            dynamic objLinha = null;

            strArtigo = DaArtigoAssociado(strComprador, ref strVendedor, ref strEAN, m_objErpBSO.DSO.Plat.Utils.FBool(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref strModulo, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), "B2BUtilArtigosParceiro")), ref strErros, Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade));
            if (Strings.Len(strArtigo) == 0)
            {
                return;
            }

            dblQuantidade = double.Parse(modBSFormatoFuncoes.DaXmlValor(DaNoXml(objXmlItem, "BaseItemDetail/TotalQuantity/Quantity/QuantityValue", 13973, strOrigem).InnerText));
            strUOM = DaNoXml(objXmlItem, "BaseItemDetail/TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded", 13975, strOrigem).InnerText;
            strUnidade = m_MapUnidades.DaUnidadePRI(strUOM);
            if (Strings.Len(strUnidade) == 0)
            {
                throw new ExpectedException(3000, strOrigem, m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13966, "GCP"), strUOM));
            }
            dblPreco = u2lpri.Arredonda(double.Parse(modBSFormatoFuncoes.DaXmlValor(DaNoXml(objXmlItem, "PricingDetail/ListOfPrice/Price/UnitPrice/UnitPriceValue", 13974, strOrigem).InnerText)), 3);

            // Unidade alternativa: the order counts and prices the article in the entity's unit,
            // whose factor is the package quantity (or the article's conversion) in base units.
            if (m_objErpBSO.TransaccoesElectronicas.B2BEntidadeUNIntegracao.Existe(Convert.ToString(m_objDocumento.TipoEntidade), Convert.ToString(m_objDocumento.Entidade), strArtigo))
            {
                strUnidadeAlt = strUnidade;
                dblQuantidadeAlt = dblQuantidade;
                strUnidade = ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Artigos.DaValorAtributo(strArtigo, "UnidadeBase"));
                dblFactor = objXmlItem.SelectSingleNode("DeliveryDetail/ItemPackagingReference/PackageReference/Quantity/QuantityValue") != null
                    ? double.Parse(modBSFormatoFuncoes.DaXmlValor(objXmlItem.SelectSingleNode("DeliveryDetail/ItemPackagingReference/PackageReference/Quantity/QuantityValue").InnerText))
                    : m_objErpBSO.Base.Artigos.DaFactorConversao(strArtigo, strUnidade, strUnidadeAlt);
                dblQuantidade = dblQuantidadeAlt * dblFactor;
                dblPreco = u2lpri.Arredonda(dblPreco / dblFactor, 3);
            }

            m_objErpBSO.Vendas.Documentos.AdicionaLinha((VndBE100.VndBEDocumentoVenda)m_objDocumento, strArtigo, ref dblQuantidade, ref strArmazem, ref strLocalizacao, dblPreco, -1, "", 1, 1, 1);
            objLinha = m_objDocumento.Linhas.GetEdita(m_objDocumento.Linhas.NumItens);
            modBSFormatoFuncoes.InitCDUs(m_objErpBSO, objLinha, "V", Convert.ToString(m_objDocumento.Tipodoc), false);
            objLinha.Quantidade = dblQuantidade;
            objLinha.Unidade = strUnidade;

            // IVA: the article's, as the entity's regime allows for the order's rate
            strCodIva = objLinha.CodIva;
            dblTaxaIva = objLinha.TaxaIva;
            modBSFormatoFuncoes.DaIvaDoArtigoPeloRegimeIva(m_objErpBSO, (int)modBSFormatoFuncoes.DaRegimeIvaCalculoBE(m_objErpBSO, "V", m_objDocumento), ref strCodIva, ref dblTaxaIva, objXmlItem.SelectSingleNode("PricingDetail/Tax/TaxPercent") == null ? 0 : double.Parse(modBSFormatoFuncoes.FormataSeparadorDecimal(objXmlItem.SelectSingleNode("PricingDetail/Tax/TaxPercent").InnerText)));
            objLinha.CodIva = strCodIva;
            objLinha.TaxaIva = dblTaxaIva;

            intNumLinha = Convert.ToInt32(double.Parse(DaNoXml(objXmlItem, "BaseItemDetail/LineItemNum/BuyerLineItemNum", 13892, strOrigem).InnerText));
            objLinha.B2BNumLinhaOrig = DaB2BNumLinhaOrig(ref intNumLinha);

            if (objXmlItem.SelectSingleNode("ListOfStructuredNote/StructuredNote[NoteID = 6]/GeneralNote") != null)
            {
                objLinha.CamposUtil["CDU_GeneralNoteJM"].Valor = objXmlItem.SelectSingleNode("ListOfStructuredNote/StructuredNote[NoteID = 6]/GeneralNote").InnerText;
            }
            // Embalagens, as the shipping notice sends them back
            if (objXmlItem.SelectSingleNode("BaseItemDetail/ListOfQuantityCoded/QuantityCoded") != null)
            {
                objLinha.CamposUtil["CDU_QuantEmbalagens"].Valor = double.Parse(modBSFormatoFuncoes.DaXmlValor(DaTextoNo(objXmlItem, "BaseItemDetail/ListOfQuantityCoded/QuantityCoded/QuantityValue")));
                objLinha.CamposUtil["CDU_UMQuantEmbalagens"].Valor = DaTextoNo(objXmlItem, "BaseItemDetail/ListOfQuantityCoded/QuantityCoded/UnitOfMeasurement/UOMCoded");
            }
            if (Strings.Len(strUnidadeAlt) > 0)
            {
                objLinha.CamposUtil["CDU_UnidadeAlternativa"].Valor = strUnidadeAlt;
                objLinha.CamposUtil["CDU_QuantidadeAlternativa"].Valor = dblQuantidadeAlt;
                objLinha.CamposUtil["CDU_FactorConversaoAlternativa"].Valor = dblFactor;
            }
        }

        /// <summary>
        /// Removes the order line with the item's partner line number and frees that number.
        /// </summary>
        private void RemoveLinhaEncomenda(XmlNode objXmlItem)
        {
            int intNumLinha = Convert.ToInt32(double.Parse(DaNoXml(objXmlItem, "BaseItemDetail/LineItemNum/BuyerLineItemNum", 13892, "_ConstroiDocumentoCHANGEORDER").InnerText));
            for (int i = 1; i <= Convert.ToInt32(m_objDocumento.Linhas.NumItens); i++)
            {
                if (m_objDocumento.Linhas.GetEdita(i).B2BNumLinhaOrig == intNumLinha)
                {
                    m_objDocumento.Linhas.Remove(i);
                    m_ColNumLinha.Remove(intNumLinha.ToString());
                    return;
                }
            }
            throw new ExpectedException(3000, "_ConstroiDocumentoCHANGEORDER", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13969, "GCP"), intNumLinha));
        }
    }
}
