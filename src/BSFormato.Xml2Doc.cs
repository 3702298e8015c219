/*
 * Turns a B2B XML message into an ERP document for the sales (V), current accounts (M) or
 * purchases (C) module. Xml2DocEx first checks the module, the B2B document code and the required
 * user fields, then calls InicializaXml2Doc and, outside module M, InicializaUnidades. It then
 * parses the XML and fills the header of the shared m_objDocumento field. A builder picked by the
 * B2B code adds the rest, and that field is returned. Any failure is written to the Windows event
 * log and rethrown.
 */
using System;
using System.Diagnostics;
using PrimaveraSupportNetSupport;
using ErpBS100;
using StdBE100;
using BasBE100;
using ICmpBS100;
using IBasBS100;
using CmpBE100;
using System.Windows.Forms;
using VndBE100;
using Microsoft.VisualBasic;
using System.Xml;
using TTEBE100;
using TesBE100;


namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {
        /// <summary>
        /// Forwards every argument to Xml2DocEx with objCampos left null, so both entry points
        /// behave the same.
        /// </summary>
        public object Xml2Doc(string strB2BTipoDoc, string strXmlDoc, string strModulo, string strTipoDoc, ref string strSerieDoc, string strTipoEntidade, string strEntidade, string strFluxo)
        {
            return Xml2DocEx(strB2BTipoDoc, strXmlDoc, strModulo, strTipoDoc, ref strSerieDoc, strTipoEntidade, strEntidade, strFluxo, null);
        }

        public object Xml2DocEx(string strB2BTipoDoc, string strXmlDoc, string strModulo, string strTipoDoc, ref string strSerieDoc, string strTipoEntidade, string strEntidade, string strFluxo, StdBE100.StdBECampos objCampos = null)
        {
            object functionReturnValue = null;
            XmlDocument objB2BActDoc = null;
            XmlNodeList arrLstDocumento = null;
            XmlNode objNoDoc = null;
            

            // Caso ocorra um Erro será lançada a Excepção

            try
            {
                // Any module other than V, M or C is rejected before initialisation or parsing
                // happens.
                if (strModulo != "V" && strModulo != "M" && strModulo != "C")
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Xml2Doc", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13863, "GCP"));
                //B2BEXC7 - O parâmetro 'Módulo' tem que ser V ou M
                }

                // Code 385 (payment proof) is accepted only with module M; for example, 385 with V
                // throws here.
                if (strB2BTipoDoc == "385" && strModulo != "M")
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Xml2Doc", "Os comprovativos de pagamento apenas podem ser integrados no módulo de Contas Correntes");
                }

                // Stops early when VerificaCDUs reports that the B2B user fields are missing.
                if (VerificaCDUs(strB2BTipoDoc) == false)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Xml2Doc", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13958, "GCP"));
                //B2BEXC18 - Os campos de utilizador para integração B2B não estão criados.
                }

                // inicializa os módulos
                InicializaXml2Doc (strModulo, strTipoDoc);


                // inicializa unidades
                if (strModulo != "M")
                {
                    // Units are prepared only for modules V and C.
                    InicializaUnidades();
                }

                objB2BActDoc = new XmlDocument();

                // efectua leitura do XML
                // caso ocorra algum erro será originada uma excepção
                try
                {
                    // Any parse failure, whether malformed or empty text, is caught below and
                    // replaced by a localised message.
                    objB2BActDoc.LoadXml(strXmlDoc);
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry("PRIMAVERA", "MITANIA | BSFormato | Xml2DocEx() | " + ex.Message, EventLogEntryType.Error, 3001);
                    // The parser's own message exists only in the event log entry above. The outer
                    // catch logs this replacement exception a second time.
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Xml2Doc", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13835, "GCP"));
                //B2BEXC1 - Mensagem B2B null ou de formato desconhecido.
                }

                // Every call gives the document a new GUID, even when the same XML is converted
                // twice.
                m_objDocumento.ID = m_objErpBSO.DSO.Plat.FuncoesGlobais.CriaGuid(true);
                m_objDocumento.Filial = m_objErpBSO.Base.Filiais.CodigoFilial;

                



                m_objDocumento.TipoEntidade = strTipoEntidade;
                m_objDocumento.Entidade = strEntidade;
                m_objDocumento.Tipodoc = strTipoDoc;

                // Strings.Len returns 0 for both null and empty. Because strSerieDoc is passed by
                // ref, the caller gets back the default series chosen here.
                if (Strings.Len(strSerieDoc) == 0)
                {
                    strSerieDoc = m_objErpBSO.Base.Series.DaSerieDefeito(strModulo, strTipoDoc, null);
                }

                    m_objDocumento.Serie = strSerieDoc;
                // A flow is checked and set only for module V. For M or C a non-empty flow is
                // ignored without error.
                if (Strings.Len(strFluxo) > 0)
                {
                    if (strModulo == "V")
                    {
                        // verifica se o fluxo de venda existe na base de dados
                        if (m_objErpBSO.Vendas.FluxosVenda.Existe(strFluxo) == false)
                        {
                            // A sales flow missing from the database throws, and its code fills
                            // the {0} placeholder of the message.
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Xml2Doc", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(26, "TTE"), new object[] {strFluxo}));
                        }

                        m_objDocumento.Fluxo = strFluxo;
                    }
                }

                // constrói tipo de documento
                switch (strB2BTipoDoc)
                {
                    // encomenda de compra
                    case "402":
                        // The XML is built into m_objDocumento by a builder matched to the B2B
                        // code: 402 order, 406 order change, 405 goods receipt.
                        ConstroiDocumentoORDER(objB2BActDoc);
                        break;

                    // alteração de encomenda
                    case "406":
                        ConstroiDocumentoCHANGEORDER(objB2BActDoc);
                        break;
                    
                    // documento de recepção
                    case "405":
                        ConstroiDocumentoGOODSRECEIPT(objB2BActDoc);
                        break;

                    // Codes 380, 381, 383 and 384 share one path. Module V goes to the sales
                    // builder, while M and C both go to the purchases builder.
                    case "384":
                    case "383":
                    case "381":
                    case "380":
                        if (strModulo == "V")
                        {
                            ConstroiDocumentoFinanceiroVendas(objB2BActDoc);
                        }
                        else
                        {
                            ConstroiDocumentoFinanceiroCompras(objB2BActDoc);
                        }


                        break;

                    case "385":
                        ConstroiDocumentoREMITTANCEADVICE(objB2BActDoc);
                        break;

                    case "701":
                    ConstroiDocumentoSALESREPORT(objB2BActDoc);
                    break;

                // Any other B2B code throws, with the code inserted into the message.
                default:
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Xml2Doc", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13959, "GCP"), new object[] {strB2BTipoDoc}));
                    //'B2BEXC17 - Tipo de documento ({0}) a integrar está indefinido (comprovativo).

                }


                // The returned value is the instance field itself, so the caller holds the same
                // object this class keeps.
                functionReturnValue = m_objDocumento;

                objB2BActDoc = null;
                arrLstDocumento = null;
                objNoDoc = null;

                return functionReturnValue;

            }

            catch (Exception ex)
            {
                // Every exception, including the validation exceptions above, is logged with event
                // id 3001. The bare throw keeps the original stack trace.
                EventLog.WriteEntry("PRIMAVERA", "MITANIA | BSFormato | Xml2DocEx() | " + ex.Message, EventLogEntryType.Error, 3001);
                throw;
            }
        }



    }
}
