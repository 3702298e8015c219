/*
 * This part of BSFormato builds outgoing B2B notification XML and checks the item lines of
 * received messages against ERP articles, using the shared m_objErpBSO for data access and
 * localized texts. GeraXmlNotificacao loads the transaction named by the notification and chooses
 * by its document type. Invoice types 380, 381, 383 and 384 get a MessageStatus from
 * GeraMessageStatus, and every other type gets an EMessage acknowledgement from
 * GeraMessageAcknowledgement. Both read the originally received message from the transaction's
 * XMLData attachment and return the serialized text with an ISO-8859-1 declaration written in.
 * ValidaArtigosXML, reachable directly or through the ITTEBSTransB2BXml interface, gathers
 * unmatched item references into the caller's dictionary.
 */
using System;
using System.Data;
using System.Xml;
using System.Text;
using Microsoft.VisualBasic;

using ErpBS100;
using StdPlatBS100;
using BasBE100;
using StdBE100;
using Primavera.Platform.Exceptions;
using UpgradeHelpers.Helpers;
using Primavera.Platform.Collections;
using ITTEBS100;


namespace EVTEVIO
{
    public partial class BSFormato:ITTEBSTransB2BXml
    {
        /// <summary>
        /// Builds an environmental-tax Tax element in a fresh local XmlDocument; when blnSummary is
        /// true it is wrapped in a TaxSummary parent. The codes, TaxPercent "0.00" and
        /// TaxableAmount "0.000" are fixed, and strValorEcoTax goes into TaxAmount as given, with
        /// no formatting. The returned node belongs to xmlDoc but is never appended to it, so it
        /// must be brought into another document with ImportNode, because AppendChild rejects nodes
        /// from a different document.
        /// </summary>
        private XmlNode ConstroiInvoiceEcoTaxElement(string strQualificador, string strValorEcoTax, bool blnSummary) 
        { 
            XmlElement xmlSummarynode = null;
            XmlElement xmlTaxnode = null;
            XmlDocument xmlDoc = new XmlDocument();


            if (blnSummary)
            {
                xmlSummarynode = xmlDoc.CreateElement("TaxSummary");
                // Every child is created through OwnerDocument so all nodes share xmlDoc, which
                // AppendChild requires.
                xmlTaxnode = xmlSummarynode.OwnerDocument.CreateElement("Tax");
                xmlSummarynode.AppendChild(xmlTaxnode);
            }
            else
            {
                xmlTaxnode = xmlDoc.CreateElement("Tax");
            }

            XmlElement TaxFunctionQualifierCoded = xmlTaxnode.OwnerDocument.CreateElement("TaxFunctionQualifierCoded");
            xmlTaxnode.AppendChild(TaxFunctionQualifierCoded);
            TaxFunctionQualifierCoded.InnerText = "Tax";
            // Comentário: Tipo de taxa
            XmlElement TaxCategoryCoded = xmlTaxnode.OwnerDocument.CreateElement("TaxCategoryCoded");
            xmlTaxnode.AppendChild(TaxCategoryCoded);
            TaxCategoryCoded.InnerText = "StandardRate";

            // Comentário: Código ecotax
            XmlElement TaxTypeCoded = xmlTaxnode.OwnerDocument.CreateElement("TaxTypeCoded");
            xmlTaxnode.AppendChild(TaxTypeCoded);
            TaxTypeCoded.InnerText = "EnvironmentalTax";

            // Comentário: referência ao código ecotax
            XmlElement TaxTypeCodedOther = xmlTaxnode.OwnerDocument.CreateElement("TaxTypeCodedOther");
            xmlTaxnode.AppendChild(TaxTypeCodedOther);

            XmlElement Identifier = xmlTaxnode.OwnerDocument.CreateElement("Identifier");
            TaxTypeCodedOther.AppendChild(Identifier);

            XmlElement Agency = xmlTaxnode.OwnerDocument.CreateElement("Agency");
            Identifier.AppendChild(Agency);

            XmlElement AgencyCoded = xmlTaxnode.OwnerDocument.CreateElement("AgencyCoded");
            Agency.AppendChild(AgencyCoded);
            AgencyCoded.InnerText = "AssignedByBuyerOrBuyersAgent";

            // Ident sits beside Agency inside Identifier, giving
            // TaxTypeCodedOther/Identifier/{Agency/AgencyCoded, Ident}.
            XmlElement Ident = xmlTaxnode.OwnerDocument.CreateElement("Ident");
            Identifier.AppendChild(Ident);
            Ident.InnerText = strQualificador;

            XmlElement TaxPercent = xmlTaxnode.OwnerDocument.CreateElement("TaxPercent");
            xmlTaxnode.AppendChild(TaxPercent);
            TaxPercent.InnerText = "0.00";

            XmlElement TaxableAmount = xmlTaxnode.OwnerDocument.CreateElement("TaxableAmount");
            xmlTaxnode.AppendChild(TaxableAmount);
            TaxableAmount.InnerText = "0.000";

            XmlElement TaxAmount = xmlTaxnode.OwnerDocument.CreateElement("TaxAmount");
            xmlTaxnode.AppendChild(TaxAmount);
            TaxAmount.InnerText = strValorEcoTax;


            // In summary mode the TaxSummary wrapper is returned, with Tax as its only child.
            if (blnSummary)
                return xmlSummarynode;
            else
                return xmlTaxnode;
        }


        /// <summary>
        /// Returns the notification XML as a string; RecepcaoIntegracao only matters when it equals
        /// 2.
        /// </summary>
        public string GeraXmlNotificacao(TTEBE100.TTEBEB2BNotificacao objNotificacao, byte RecepcaoIntegracao)
        {
            string GeraXmlNotificacao = "";
            TTEBE100.TTEBEB2BTransacao TransaccaoRec = null;
            try
            {
                // A null notification fails before any transaction lookup.
                if (objNotificacao == null)
                {
                    throw new Exception("3000, _GeraXmlNotificacao, " + m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13829, "GCP"));
                }

                // The transaction is read fresh by its ID; its B2BTipoDoc drives both the check
                // and the routing below.
                TransaccaoRec = m_objErpBSO.TransaccoesElectronicas.B2BTransaccoes.Edita(objNotificacao.IDB2BTransaccao);

                // With RecepcaoIntegracao 2, only the four invoice types may proceed; for example
                // type "402" stops here with resource message 13953.
                if (RecepcaoIntegracao == 2 && TransaccaoRec.B2BTipoDoc != "383" && TransaccaoRec.B2BTipoDoc != "384"
                    && TransaccaoRec.B2BTipoDoc != "381" && TransaccaoRec.B2BTipoDoc != "380")
                {
                    throw new ExpectedException(3000, "_GeraXmlNotificacao", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13953, "GCP"));
                }

                // Invoice types get a status reply that refers to the received MessageId, and all
                // others get a message acknowledgement.
                switch (TransaccaoRec.B2BTipoDoc)
                {
                    case "384":
                    case "381":
                    case "383":
                    case "380":

                        GeraXmlNotificacao = GeraMessageStatus(objNotificacao, TransaccaoRec);
                        break;
                    default:

                        GeraXmlNotificacao = GeraMessageAcknowledgement(objNotificacao, TransaccaoRec);
                        break;
                }

                TransaccaoRec = null;
            }
            catch (Exception ex) 
            {
                // Every exception, ExpectedException included, leaves as a plain Exception whose
                // message starts with the Information.Err() number, the method name and resource
                // text 13830, followed by the inner message.
                throw new Exception(Information.Err().Number.ToString() + ", _BSFormato.GeraXmlNotificacao, " + m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13830, "GCP") + ex.Message);
            }
            return GeraXmlNotificacao;
        }


        /// <summary>
        /// Produces a MessageStatus document: Reference holds the MessageId of the received
        /// message, Date holds the notification date, and StatusInformation/Status holds the status
        /// text. An Error block is added only for B2BERRO notifications.
        /// </summary>
        private string GeraMessageStatus(TTEBE100.TTEBEB2BNotificacao objNotificacao, TTEBE100.TTEBEB2BTransacao objTransaccao)
        {

            string GeraMessageStatus = "";
            System.Xml.XmlProcessingInstruction xmlDecNode = null;
            XmlDocument xmlDoc = null;
            XmlElement xmlMSnode = null;
            XmlElement xmlNode = null;
            XmlElement xmlNode2 = null;
            XmlElement xmlAux = null;
            string strIDManTranIntegracao = "";


            try
            {
                // The MessageId is read first, so a message without one fails before any XML is
                // built.
                strIDManTranIntegracao = DaMessageId(objTransaccao);

                xmlDoc = new XmlDocument();
                xmlDecNode = xmlDoc.CreateProcessingInstruction("xml", " version='1.0' encoding='ISO-8859-1'");
                xmlDoc.AppendChild(xmlDecNode);

                xmlMSnode = xmlDoc.CreateElement("MessageStatus");
                // On this fresh document only the declaration exists, so DocumentElement is null
                // here; the guard keeps the document to one root element.
                if(xmlDoc.DocumentElement!=null)
                {
                    xmlDoc.RemoveChild(xmlDoc.DocumentElement);
                }
                xmlDoc.AppendChild(xmlMSnode);

                // MessageStatus-> Reference 
                xmlAux = xmlMSnode.OwnerDocument.CreateElement("Reference");
                xmlMSnode.AppendChild(xmlAux);
                xmlAux.InnerText = strIDManTranIntegracao;

                // MessageStatus -> Date
                xmlAux = xmlMSnode.OwnerDocument.CreateElement("Date");
                xmlMSnode.AppendChild(xmlAux);
                xmlAux.InnerText = modBSFormatoFuncoes.GetStringFromDate(objNotificacao.DataNotificacao,modBSFormatoFuncoes.enuXMLDateFormat.AAAA_MM_DD_T_HH_MM_SS);

                // MessageStatus -> StatusInformation
                xmlNode = xmlMSnode.OwnerDocument.CreateElement("StatusInformation");
                xmlMSnode.AppendChild(xmlNode);

                // MessageStatus -> StatusInformation -> Status
                xmlNode2 = xmlNode.OwnerDocument.CreateElement("Status");
                xmlNode.AppendChild(xmlNode2);
                xmlNode2.InnerText = objNotificacao.StatusNotificacao;

                // The Error block is added only for the error type; other notification types carry
                // just the Status.
                if (objNotificacao.TipoNotificacao == TTEBE100.TTEBEB2BNotificacao.TTEB2BTypeNotificacao.B2BERRO)
                {
                    // MessageStatus -> StatusInformation -> Error
                    xmlAux = xmlNode.OwnerDocument.CreateElement("Error");
                    xmlNode.AppendChild(xmlAux);

                    // MessageStatus -> StatusInformation -> Error -> Type
                    xmlNode2 = xmlAux.OwnerDocument.CreateElement("Type");
                    xmlAux.AppendChild(xmlNode2);
                    xmlNode2.InnerText = objNotificacao.DaTextoTypeNotificacao(TTEBE100.TTEBEB2BNotificacao.TTEB2BTypeNotificacao.B2BERRO);

                    // MessageStatus -> StatusInformation -> Error -> Code
                    xmlNode2 = xmlAux.OwnerDocument.CreateElement("Code");
                    xmlAux.AppendChild(xmlNode2);
                    xmlNode2.InnerText = objNotificacao.CodErro;

                    // MessageStatus -> StatusInformation -> Error -> Note
                    xmlNode2 = xmlAux.OwnerDocument.CreateElement("Note");
                    xmlAux.AppendChild(xmlNode2);
                    xmlNode2.InnerText = objNotificacao.Notas;
                }

                // InnerXml is scanned for the exact text <?xml version="1.0"?>, and every
                // occurrence (start 1, count -1, binary compare) gets the ISO-8859-1 encoding
                // attribute; if that exact text is absent, the string is returned unchanged.
                GeraMessageStatus = Strings.Replace(xmlDoc.InnerXml, "<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", 1, -1, CompareMethod.Binary);

                xmlDecNode = null;
                xmlDoc = null;
                xmlMSnode = null;
                xmlNode = null;
                xmlNode2 = null;
                xmlAux = null;

            }
            catch (Exception ex)
            {
                throw new Exception(Information.Err().Number.ToString() + ", _BSFormato.GeraMessageStatus, " + ex.Message);
            }
            return GeraMessageStatus;
        }


        /// <summary>
        /// Returns the text of the first MessageId element at any depth of the transaction's
        /// attached XML.
        /// </summary>
        private string DaMessageId(TTEBE100.TTEBEB2BTransacao objTransaccao)
        {
            string DaMessageId = "";
            string strXmlAux = "";
            System.Xml.XmlDocument xmlDocLocal = null;
            System.Xml.XmlNodeList xmlNodes = null;
            System.Xml.XmlNode xmlNode = null;

            try
            {
                // UTF8Encoding.Default is the inherited Encoding.Default, so the bytes are decoded
                // with the platform default encoding, not explicitly as UTF-8.
                strXmlAux = UTF8Encoding.Default.GetString(objTransaccao.Anexos.XMLData);
                xmlDocLocal = new System.Xml.XmlDocument();

                // A parse failure is swallowed, which leaves xmlDocLocal empty, so unreadable XML
                // ends in the same "no MessageId" error (13831) as a valid message without one.
                try
                {
                    xmlDocLocal.LoadXml(strXmlAux);
                }
                catch 
                {
    
                }
                
                xmlNodes = xmlDocLocal.GetElementsByTagName("MessageId");

                if (xmlNodes.Count == 0)
                {
                    throw new Exception("3000, _DaMessageId, " + m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13831, "GCP"));
                }

                // With several MessageId elements, only the first in document order is used.
                xmlNode = xmlNodes.Item(0);

                DaMessageId = xmlNode.InnerText;

                xmlDocLocal = null;
                xmlNodes = null;
                xmlNode = null;
            }
            catch (Exception ex) 
            {
                // The rethrown message combines the Err number, ex.Source and ex.Message, so the
                // 13831 text and failures such as missing attachment data all surface here.
                throw new Exception(Information.Err().Number.ToString() + ", " + ex.Source + ", " + ex.Message);
            }
            return DaMessageId;

        }


        /// <summary>
        /// Builds an EMessage envelope with MessageId, SenderId, ReceiverId, MessageDate and an
        /// EDocument. The EDocument's DocumentData holds a separate MessageAcknowledgement
        /// document, passed through Base64Codifica as text.
        /// </summary>
        private string GeraMessageAcknowledgement(TTEBE100.TTEBEB2BNotificacao objNotificacao, TTEBE100.TTEBEB2BTransacao objTransaccao)
        {
            string GeraMessageAcknowledgement = "";

            System.Xml.XmlProcessingInstruction xmlDecNode = null;
            XmlDocument xmlDoc = null;
            XmlDocument xmlContainerDoc = null;
            XmlElement xmlMessagenode = null;
            XmlElement xmlNode1 = null;
            XmlElement xmlNode21 = null;
            XmlElement xmlNode22 = null;
            XmlElement xmlDocDatanode = null;
            string strSenderId = "";
            string strReceiverId = "";
            byte[] arrOriginalMessage = null;
            string strAckLocation = "";


            try
            {
                xmlDoc = new XmlDocument();
                xmlDecNode = xmlDoc.CreateProcessingInstruction("xml", " version='1.0' encoding='ISO-8859-1'");
                xmlDoc.AppendChild(xmlDecNode);

                // The sender address must be non-empty; Strings.Len gives 0 for null as well, so a
                // null address also stops with 13746.
                strSenderId = DaEnderecoDe(true);
                if (Strings.Len(strSenderId) == 0)
                {
                    throw new ExpectedException(3000, "GeraMessageAcknowledgement", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13746, "GCP"));
                }

                // The receiver address is resolved for the transaction's entity type and entity,
                // and an empty result stops with 13757 formatted with the entity code.
                strReceiverId = DaEnderecoPara(objTransaccao.TipoEntidade, objTransaccao.Entidade, true);
                if (Strings.Len(strReceiverId) == 0)
                {
                    throw new ExpectedException(3000, "GeraMessageAcknowledgement", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13757, "GCP"), objTransaccao.Entidade));
                }

                xmlMessagenode = xmlDoc.CreateElement("EMessage");
                if (xmlDoc.DocumentElement != null)
                {
                    xmlDoc.RemoveChild(xmlDoc.DocumentElement);
                }
                xmlDoc.AppendChild(xmlMessagenode);

                // MessageId
                xmlNode1 = xmlMessagenode.OwnerDocument.CreateElement("MessageId");
                xmlMessagenode.AppendChild(xmlNode1);
                // The envelope's MessageId and the DocumentId ("ACK_" plus the same value) both
                // come from the transaction ID through FormataGUID.
                xmlNode1.InnerText = modBSFormatoFuncoes.FormataGUID(objTransaccao.ID);

                // SenderId
                xmlNode1 = xmlMessagenode.OwnerDocument.CreateElement("SenderId");
                xmlMessagenode.AppendChild(xmlNode1);
                xmlNode1.InnerText = strSenderId;

                // ReceiverId
                xmlNode1 = xmlMessagenode.OwnerDocument.CreateElement("ReceiverId");
                xmlMessagenode.AppendChild(xmlNode1);
                xmlNode1.InnerText = strReceiverId;

                // MessageDate
                xmlNode1 = xmlMessagenode.OwnerDocument.CreateElement("MessageDate");
                xmlMessagenode.AppendChild(xmlNode1);
                xmlNode1.InnerText = modBSFormatoFuncoes.GetStringFromDate(objNotificacao.DataNotificacao, modBSFormatoFuncoes.enuXMLDateFormat.AAAA_MM_DD_T_HH_MM_SS);

                ////////////////////////////////////////////////////////////////////////
                // <EDocument documentType="message acknowledgement" contentType="xml">
                xmlNode1 = xmlMessagenode.OwnerDocument.CreateElement("EDocument");
                // These two attributes mark the payload as an XML message acknowledgement.
                xmlNode1.SetAttribute("documentType", "message acknowledgement");
                xmlNode1.SetAttribute("contentType", "xml");

                xmlMessagenode.AppendChild(xmlNode1);

                // DocumentId
                xmlNode21 = xmlMessagenode.OwnerDocument.CreateElement("DocumentId");
                xmlNode1.AppendChild(xmlNode21);
                xmlNode21.InnerText = "ACK_" + modBSFormatoFuncoes.FormataGUID(objTransaccao.ID);

                // DocumentData
                xmlDocDatanode = xmlMessagenode.OwnerDocument.CreateElement("DocumentData");
                xmlNode1.AppendChild(xmlDocDatanode);

                // Criar XMLDocument para efeitos do Base64
                xmlContainerDoc = new XmlDocument();
                // The same declaration variable is reused for the inner document; the outer
                // declaration is already attached, so reassigning it does not affect it.
                xmlDecNode = xmlContainerDoc.CreateProcessingInstruction("xml", " version='1.0' encoding='ISO-8859-1'");
                xmlContainerDoc.AppendChild(xmlDecNode);

                // MessageAcknowledgement
                xmlNode22 = xmlContainerDoc.CreateElement("MessageAcknowledgement");
                xmlContainerDoc.AppendChild(xmlNode22);

                // AcknowledgementLocation
                strAckLocation = UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>(m_objErpBSO.Base.Clientes.DaValorAtributo(objTransaccao.Entidade, "CodigoGLN"));
                // The acknowledgement location is the customer's CodigoGLN attribute, read from
                // Clientes whatever the transaction's entity type. An empty value raises 13954
                // before anything is returned.
                if (Strings.Len(strAckLocation) == 0)
                {
                    throw new ExpectedException(3000, "GeraMessageAcknowledgement", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13954, "GCP"), objTransaccao.Entidade));
                }

                xmlNode1 = xmlNode22.OwnerDocument.CreateElement("AcknowledgementLocation");
                xmlNode22.AppendChild(xmlNode1);
                xmlNode1.InnerText = strAckLocation;

                // AcknowledgementReferenceNumber
                arrOriginalMessage = (byte[])UpgradeHelpers.Helpers.ArraysHelper.DeepCopy(objTransaccao.Anexos.XMLData);

                // The reference number is taken from the original message text and document type
                // by DaReferenciaMensagem; the text is decoded from a copy of XMLData with the
                // platform default encoding.
                xmlNode1 = xmlNode22.OwnerDocument.CreateElement("AcknowledgementReferenceNumber");
                xmlNode22.AppendChild(xmlNode1);
                xmlNode1.InnerText = DaReferenciaMensagem(UTF8Encoding.Default.GetString(arrOriginalMessage),objTransaccao.B2BTipoDoc);


                // AcknowledgementNote
                xmlNode1 = xmlNode22.OwnerDocument.CreateElement("AcknowledgementNote");
                xmlNode22.AppendChild(xmlNode1);
                // The note repeats the notification date in the compact AAAAMMDD_T_HHMMSS_0000
                // layout, unlike the MessageDate layout above.
                xmlNode1.InnerText = modBSFormatoFuncoes.GetStringFromDate(objNotificacao.DataNotificacao, modBSFormatoFuncoes.enuXMLDateFormat.AAAAMMDD_T_HHMMSS_0000);

                // The inner document gets the same declaration rewrite as the outer one before it
                // is passed to Base64Codifica, so the encoded payload carries its own ISO-8859-1
                // declaration.
                xmlDocDatanode.InnerText = Base64Codifica(Strings.Replace(xmlContainerDoc.InnerXml, "<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", 1, -1, CompareMethod.Binary));

                // Serializing happens only after DocumentData is filled, so the returned string
                // includes the encoded payload.
                GeraMessageAcknowledgement = Strings.Replace(xmlDoc.InnerXml, "<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", 1, -1, CompareMethod.Binary);

                xmlDecNode = null;
                xmlDoc = null;
                xmlMessagenode= null;
                xmlNode1 = null;
                xmlNode21 = null;
                xmlNode22 = null;
                xmlDocDatanode = null;
                arrOriginalMessage = new byte[1];
            }
            catch (Exception ex)
            {
                arrOriginalMessage = new byte[1];
                throw new Exception(Information.Err().Number.ToString() + ", _BSFormato.GeraMessageAcknowledgement, " + ex.Message);
            }
            return GeraMessageAcknowledgement;
        }


        public void InicializaMotorFormato(string strIdFormato)
        {
            
        }


        public BasBE100.BasBEResumoIvas ObtemResumosIVA(string strB2BTipoDoc, string strXml)
        {
            return null;
        }


        public void PreencheTimeStamp(string strB2BTipoDoc, ref string strXmlDoc, string strTimeStamp)
        {
            
        }


        public bool ValidaArtigosFornecedor(string strB2BTipoDoc, string strXmlDoc, string strTipoEntidade, string strEntidade, ref PrimaveraOrderedDictionary colArtigosXML)
        {
            return false;
        }


        /// <summary>
        /// Matches the message's item lines to ERP articles as the import builders do
        /// (DaArtigoAssociado). Each article that matches none goes into colArtigosXML, keyed by the
        /// partner's first reference (buyer, seller, then EAN) with its description. Returns true
        /// when every article with a reference matched.
        /// </summary>
        public bool ValidaArtigosXML(string strB2BTipoDoc, string strXmlDoc, string strTipoEntidade, string strEntidade, ref PrimaveraOrderedDictionary colArtigosXML)
        {
            // strFormato is a local because the communication-attribute lookup takes it by ref,
            // and a literal cannot be passed by ref.
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNodeList objXmlItens = null;
            string strPrefixo = "";
            string strFormato = "eTrans";
            bool blnUsaArtigoEntidade = false;
            bool blnTodos = true;

            try
            {
                // Malformed XML is reported as ExpectedException 13835, and colArtigosXML is left
                // untouched.
                objXmlDoc.LoadXml(strXmlDoc);
            }
            catch (Exception)
            {
                throw new ExpectedException(3000, "_ValidaArtigosXML", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13835, "GCP"));
            }

            // Each message type keeps its items, and the part numbers inside them, at its own path.
            switch (strB2BTipoDoc)
            {
                // Orders, change orders and sales reports keep their part numbers under
                // BaseItemDetail/ inside each item.
                case "402":
                    objXmlItens = objXmlDoc.SelectNodes("/Order/OrderDetail/ListOfItemDetail/ItemDetail");
                    strPrefixo = "BaseItemDetail/";
                    break;
                case "406":
                    objXmlItens = objXmlDoc.SelectNodes("/ChangeOrder/ChangeOrderDetail/ListOfChangeOrderItemDetail/ChangeOrderItemDetail/ItemDetailChanges/ItemDetail");
                    strPrefixo = "BaseItemDetail/";
                    break;
                case "701":
                    objXmlItens = objXmlDoc.SelectNodes("/SalesReport/SalesReportDetail/ListOfItemDetail/ItemDetail");
                    strPrefixo = "BaseItemDetail/";
                    break;
                // Goods receipt items carry ItemIdentifiers directly, so strPrefixo stays empty.
                case "405":
                    objXmlItens = objXmlDoc.SelectNodes("/GoodsReceipt/GoodsReceiptDetail/ListOfGoodsReceiptItemDetail/GoodsReceiptItemDetail");
                    break;
                case "380":
                case "381":
                case "383":
                case "384":
                    // Paths use unprefixed names, which in XPath match only elements in no
                    // namespace; when nothing matches, the loop is skipped and true is returned.
                    objXmlItens = objXmlDoc.SelectNodes("/Invoice/InvoiceDetail/ListOfInvoiceItemDetail/InvoiceItemDetail");
                    strPrefixo = "InvoiceBaseItemDetail/";
                    break;
                default:
                    // Unknown types raise 13959 formatted with the type code, before the
                    // dictionary is created.
                    throw new ExpectedException(3000, "_ValidaArtigosXML", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13959, "GCP"), new object[] { strB2BTipoDoc }));
            }

            // A caller's existing dictionary is kept and added to, and a new one is created only
            // when null is passed.
            if (colArtigosXML == null)
            {
                colArtigosXML = new PrimaveraOrderedDictionary();
            }

            // The partner-articles setting is read once for the entity and passed to
            // DaArtigoAssociado for every item.
            blnUsaArtigoEntidade = m_objErpBSO.DSO.Plat.Utils.FBool(modBSFormatoFuncoes.DaValorAtributoComunicacaoEntidade(m_objErpBSO, ref strFormato, strTipoEntidade, strEntidade, "B2BUtilArtigosParceiro"));

            foreach (XmlNode objXmlItem in objXmlItens)
            {
                string strComprador = DaTextoNo(objXmlItem, strPrefixo + "ItemIdentifiers/PartNumbers/BuyerPartNumber/PartNum/PartID");
                string strVendedor = DaTextoNo(objXmlItem, strPrefixo + "ItemIdentifiers/PartNumbers/SellerPartNumber/PartNum/PartID");
                string strEAN = DaTextoNo(objXmlItem, strPrefixo + "ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier");
                string strErros = "";
                // The key comes from the first non-empty reference: for buyer "", seller "S1" and
                // EAN "E9", it is "S1".
                string strReferencia = Strings.Len(strComprador) > 0 ? strComprador : (Strings.Len(strVendedor) > 0 ? strVendedor : strEAN);

                // An item with no reference at all (a change naming only its line) has no article
                // to associate.
                if (Strings.Len(strReferencia) > 0 && Strings.Len(DaArtigoAssociado(strComprador, ref strVendedor, ref strEAN, blnUsaArtigoEntidade, ref strErros, strTipoEntidade, strEntidade)) == 0)
                {
                    // The && stops early, so DaArtigoAssociado runs only for items that have a
                    // reference. strReferencia is fixed before the call, so any change the call
                    // makes to strVendedor or strEAN through ref does not alter the key.
                    blnTodos = false;
                    // Duplicate references keep the first item's description, but any unmatched
                    // item still sets the result to false.
                    if (!colArtigosXML.Contains(strReferencia))
                    {
                        colArtigosXML.Add(strReferencia, DaTextoNo(objXmlItem, strPrefixo + "ItemIdentifiers/ItemDescription"));
                    }
                }
            }

            // With no items, or only items without references, the result stays true.
            return blnTodos;
        }

        /// <summary>
        /// The text of the first node at the path under objXmlNo, or "" when there is none.
        /// </summary>
        private static string DaTextoNo(XmlNode objXmlNo, string strXPath)
        {
            // The relative path resolves from objXmlNo, so each item reads only its own
            // identifiers; InnerText joins all descendant text of the node.
            XmlNode objXmlNoTexto = objXmlNo.SelectSingleNode(strXPath);
            return objXmlNoTexto == null ? "" : objXmlNoTexto.InnerText;
        }

        /// <summary>
        /// Interface calls forward to the public method, passing the same ref dictionary, so a
        /// dictionary created there reaches the interface caller. The bare rethrow passes
        /// exceptions, ExpectedException included, on unchanged.
        /// </summary>
        bool ITTEBSTransB2BXml.ValidaArtigosXML(string strB2BTipoDoc, string strXmlDoc, string strTipoEntidade, string strEntidade, ref PrimaveraOrderedDictionary colArtigosXML)
        {
            try
            {
                return ValidaArtigosXML(strB2BTipoDoc, strXmlDoc, strTipoEntidade, strEntidade, ref colArtigosXML);
            }
            catch { throw; }
        }
    }
}
