/*
 * Checks an incoming B2B XML document against an ERP document object by comparing their totals,
 * and reports any difference as a warning rather than an error. The XML text is loaded first, and
 * a load failure becomes an expected exception with a localized message. The document type code
 * then selects one XPath for an order, an order change or an invoice. The first matching amount is
 * rounded and compared with the ERP total net of VAT and eco-tax.
 */
using Primavera.Platform.Exceptions;
using System;
using System.Xml;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {
        /// <summary>
        /// objDoc is read through dynamic binding, so at runtime it must expose Arredondamento,
        /// TotalDocumento, TotalIva, TotalEcotaxa and Moeda. Returns true on every path that does
        /// not throw.
        /// </summary>
        public bool ValidaDadosAdicionais(string strB2BTipoDoc, object objDoc, string strXmlDoc, ref string strAvisos, ref string strErros)
        {
            //Valida a correspondência entre os campos XML e o documento
            bool bolErro = false;
            XmlDocument xmlDoc = null;                       //Documento XML
            XmlNodeList xmlNos = null;                       //Lista de nós do Xml
            double dblTotalDocumentoXml = 0;                    //Total documento do ficheiro XML
            // Both totals are rounded to the decimals given by objDoc.Arredondamento before
            // comparison, so exact double equality decides whether a warning is added.
            double dblTotalDocumentoERP = 0;                   //Total documento do ERP

            try
            {
                //Preenche parâmetros de saída
                strAvisos = "";
                // Both outputs start empty, so the caller sees no stale messages even when the
                // load below throws.
                strErros = "";

                //Cria o objecto XML
                xmlDoc = new XmlDocument();
                try
                {
                    //Carrega documento
                    xmlDoc.LoadXml(strXmlDoc);
                }
                catch (Exception)
                {
                    // Any load failure, including empty or null text, is replaced by error 3000
                    // with resource text 13955, and the original exception is not kept.
                    throw (new ExpectedException(3000, "_ValidaDadosAdicionais", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13955, "GCP")));
                }

                //Preenche parâmetros de saída
                strErros = "";
                strAvisos = "";

                // Valida o retorno
                bolErro = true;

                // De acordo com o tipo de documento, aplica as validações definidas abaixo
                switch(strB2BTipoDoc)
                {
                    // Documento 04-02: Encomenda
                    case "402": {
                        //Obtem o nó XML com o campo total do documento
                        xmlNos = xmlDoc.SelectNodes("/Order/OrderSummary/TotalAmount/MonetaryValue/MonetaryAmount");
                        // Without the summary amount node no comparison is made and no warning is
                        // added.
                        if (xmlNos.Count > 0)
                        {
                            //Efectua a validacao
                            dblTotalDocumentoXml = PrimaveraSupportNetSupport.PInvoke.SafeNative.u2lpri.Arredonda(double.Parse(modBSFormatoFuncoes.DaXmlValor(xmlNos.Item(0).InnerText)), (short)((dynamic)objDoc).Arredondamento);
                            // Example: TotalDocumento 123.00, TotalIva 23.00 and TotalEcotaxa 0
                            // with 2 decimals give 100.00, so an XML amount of 100.00 matches
                            // while 99.50 adds a warning. A double.Parse failure on the XML value
                            // escapes through the outer rethrow, not as error 3000.
                            dblTotalDocumentoERP = PrimaveraSupportNetSupport.PInvoke.SafeNative.u2lpri.Arredonda(Convert.ToDouble(((dynamic)objDoc).TotalDocumento) - Convert.ToDouble(((dynamic)objDoc).TotalIva) - Convert.ToDouble(((dynamic)objDoc).TotalEcotaxa), (short)((dynamic)objDoc).Arredondamento);
                            if (dblTotalDocumentoXml != dblTotalDocumentoERP)
                            {
                                // Resource 13956 is filled with the ERP total, the currency and
                                // the XML total in that order, and appended to the warnings, so
                                // strErros stays empty.
                                strAvisos += m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13956, "GCP"), dblTotalDocumentoERP, ((dynamic)objDoc).Moeda, dblTotalDocumentoXml);
                            }
                        }

                        break;
                    }
                    // Documento 04-06: Alteração De Encomenda
                    case "406": {
                        // Obtem o nó XML com o campo total do documento
                        xmlNos = xmlDoc.SelectNodes("/ChangeOrder/ChangeOrderSummary/OriginalOrderSummary/OrderSummary/TotalAmount/MonetaryValue/MonetaryAmount");
                        // An order change is checked against the original order summary held
                        // inside it, not a revised total.
                        if (xmlNos.Count > 0)
                        {
                            //Efectua a validacao
                            dblTotalDocumentoXml = PrimaveraSupportNetSupport.PInvoke.SafeNative.u2lpri.Arredonda(double.Parse(modBSFormatoFuncoes.DaXmlValor(xmlNos.Item(0).InnerText)), (short)((dynamic)objDoc).Arredondamento);
                            dblTotalDocumentoERP = PrimaveraSupportNetSupport.PInvoke.SafeNative.u2lpri.Arredonda(Convert.ToDouble(((dynamic)objDoc).TotalDocumento) - Convert.ToDouble(((dynamic)objDoc).TotalIva) - Convert.ToDouble(((dynamic)objDoc).TotalEcotaxa), (short)((dynamic)objDoc).Arredondamento);
                            if (dblTotalDocumentoXml != dblTotalDocumentoERP)
                            {
                                strAvisos += m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13956, "GCP"), dblTotalDocumentoERP, ((dynamic)objDoc).Moeda, dblTotalDocumentoXml);
                            }
                        }
        
                        break;
                    }
                    // Documento 38-04: Fatura
                    case "384": {
                        //Obtem o nó XML com o campo total do documento
                        xmlNos = xmlDoc.SelectNodes("/Invoice/InvoiceSummary/InvoiceTotals/TotalAmountPayable/MonetaryValue/MonetaryAmount");
                        // Invoices use the payable total, compared with the same ERP net figure as
                        // orders.
                        if (xmlNos.Count > 0)
                        {
                            //Efectua a validacao
                            dblTotalDocumentoXml = PrimaveraSupportNetSupport.PInvoke.SafeNative.u2lpri.Arredonda(double.Parse(modBSFormatoFuncoes.DaXmlValor(xmlNos.Item(0).InnerText)), (short)((dynamic)objDoc).Arredondamento);
                            dblTotalDocumentoERP = PrimaveraSupportNetSupport.PInvoke.SafeNative.u2lpri.Arredonda(Convert.ToDouble(((dynamic)objDoc).TotalDocumento) - Convert.ToDouble(((dynamic)objDoc).TotalIva) - Convert.ToDouble(((dynamic)objDoc).TotalEcotaxa), (short)((dynamic)objDoc).Arredondamento);
                            if (dblTotalDocumentoXml != dblTotalDocumentoERP)
                            {
                                strAvisos += m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13956, "GCP"), dblTotalDocumentoERP, ((dynamic)objDoc).Moeda, dblTotalDocumentoXml);
                            }
                        }
                        // Any other type code leaves the switch with no checks and both outputs
                        // empty.
                        break;
                    }
                }
     
                //Liberta recursos 
                xmlDoc = null;
                xmlNos = null;
            }
            catch
            {
                // Lança exceção
                throw;
            }

            // Retorno
            return bolErro;
        }
    }
}
