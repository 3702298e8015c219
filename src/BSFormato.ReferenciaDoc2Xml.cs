/*
 * Maps incoming B2B XML messages to ERP entity codes, and turns sales documents into outgoing B2B
 * XML. DaReferenciaDocumento parses the message and reads party GLNs from XPath locations that
 * depend on the B2B document type code. It then resolves them to one client, supplier or other
 * third-party code through up to three SQL lookups, each run only while no single match has been
 * found. Doc2Xml accepts only sales documents of module "V" that pass VerificaCDUs, and runs
 * InicializaDoc2Xml and InicializaUnidades before any builder. It then passes a fresh XmlDocument
 * to the builder for the requested type and returns its text with an ISO-8859-1 declaration.
 * Rejected input in both methods ends in an ExpectedException with code 3000.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using StdPlatBS100;
using StdBE100;
using ErpBS100;
using TTEBE100;
using ITTEBS100;
using CmpBE100;
using TesBE100;
using VndBE100;
using System.Xml;

namespace EVTEVIO
{
	public partial class BSFormato : ITTEBSTransB2BXml
	{
        #region "Funcoes Publicas"

        /// <summary>
        /// Referência de documento
        /// </summary>
        /// <param name="strB2BTipoDoc">Código do tipo de documento para trocas B2B</param>
        /// <param name="strXmlDoc">Texto XML</param>
        /// <returns>Código da entidade (Cliente, Fornecedor ou Outro Terceiro)</returns>
        public string DaReferenciaDocumento(string strB2BTipoDoc, string strXmlDoc)
        {
            // s is assigned only once every lookup step has run, so the method returns either the
            // resolved code or an empty string when no step recorded an error; every other outcome
            // is an exception.
            string s = "";
            XmlDocument XmlDoc = null;
            StdBELista objListaEntidade = null;
            string Sql = "";
            string GLNEntidade = "";
            string GLNContratoForn = "";
            string GLNContratoClie = "";
            string strEntidade = "";
            // Holds the message of the latest failed lookup; it is not thrown at once so a later,
            // stricter lookup can still find the entity, and it is raised at the end only when
            // none did.
            string ErrosDocumentosEntidade = "";

            try
            {
                s = "";

                // Entity resolution depends on these user-defined fields by name in the SQL below,
                // so it is refused up front when any of them is not defined.
                if (m_objErpBSO.Base.Clientes.DaDefCamposUtil().Existe("CDU_CodInternoJM") == false || m_objErpBSO.Base.Clientes.DaDefCamposUtil().Existe("CDU_GLNFornecedor") == false || m_objErpBSO.Base.Fornecedores.DaDefCamposUtil().Existe("CDU_CodInternoJM") == false || m_objErpBSO.Base.Fornecedores.DaDefCamposUtil().Existe("CDU_GLNFornecedor") == false || (m_objErpBSO.Base.Clientes.DaDefCamposUtil().Existe("CDU_EntidadeRecebimentoJM") == false || (m_objErpBSO.Base.OutrosTerceiros.DaDefCamposUtil().Existe("CDU_CodInternoJM") == false || m_objErpBSO.Base.OutrosTerceiros.DaDefCamposUtil().Existe("CDU_GLNFornecedor") == false || m_objErpBSO.Base.OutrosTerceiros.DaDefCamposUtil().Existe("CDU_EntidadeRecebimentoJM") == false)))
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "TTEBSTransB2BXml.DaReferenciaDocumento", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13854, "GCP"));
                }

                XmlDoc = new XmlDocument();

                try
                {
                    // Any parse error of the incoming text is replaced by resource message 13855,
                    // so callers see a single expected error code instead of the parser's own
                    // exception.
                    XmlDoc.LoadXml(strXmlDoc);
                }
                catch 
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "TTEBSTransB2BXml.DaReferenciaDocumento", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13855, "GCP"));

                }

                // Primeiro vamos buscar as entidades no XML consoante o documento recebido

                ErrosDocumentosEntidade = "";
                // Each type code fills three roles: GLNEntidade is the GLN searched first,
                // GLNContratoClie is the receiving or internal code used by the later lookups, and
                // GLNContratoForn is the seller-side GLN used by the last one. Every path read
                // here must exist, because SelectSingleNode returns null for a missing node and
                // the InnerText read then throws. A type code not listed leaves all three empty,
                // which ends in error 13856.
                switch (strB2BTipoDoc)
                {
                    case "402":

                        // ORDERS - PURCHASE ORDER

                        GLNEntidade = XmlDoc.SelectSingleNode("/Order/OrderHeader/OrderParty/BuyerParty/Party/PartyID/Identifier/Ident").InnerText;

                        // The null-conditional read lets an order without OrderTypeCodedOther fall
                        // to the default branch; only "SRV" orders skip reading the ship-to party,
                        // so for them that node need not exist.
                        switch (XmlDoc.SelectSingleNode("/Order/OrderHeader/OrderType/OrderTypeCodedOther")?.InnerText)
                        {
                            case "SRV":
                                // For "SRV" the buyer GLN doubles as the receiving code, so the
                                // later lookups search the same GLN as the first.
                                GLNContratoClie = GLNEntidade;
                                break;
                            default:
                                // For any other order type the ship-to party's GLN becomes the
                                // code matched against the receiving or internal-code fields in
                                // the later lookups.
                                GLNContratoClie = XmlDoc.SelectSingleNode("/Order/OrderHeader/OrderParty/ShipToParty/Party/PartyID/Identifier/Ident").InnerText;
                                break;
                        }
                        GLNContratoForn = XmlDoc.SelectSingleNode("/Order/OrderHeader/OrderParty/SellerParty/Party/PartyID/Identifier/Ident").InnerText;
                        break;

                    case "406":

                        // ORDCHG - PURCHASE ORDER CHANGE REQUEST FROM THE BUYER

                        GLNEntidade = XmlDoc.SelectSingleNode("/ChangeOrder/ChangeOrderHeader/OrderHeaderChanges/OrderHeader/OrderParty/BuyerParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoClie = XmlDoc.SelectSingleNode("/ChangeOrder/ChangeOrderHeader/OrderHeaderChanges/OrderHeader/OrderParty/ShipToParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoForn = XmlDoc.SelectSingleNode("ChangeOrder/ChangeOrderHeader/OrderHeaderChanges/OrderHeader/OrderParty/SellerParty/Party/PartyID/Identifier/Ident").InnerText;
                        break;

                    case "405":

                        // RECADV - GOODS RECEIPT

                        GLNEntidade = XmlDoc.SelectSingleNode("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptParty/ScheduleParty/BuyerParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoClie = XmlDoc.SelectSingleNode("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptParty/ScheduleParty/ShipToParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoForn = XmlDoc.SelectSingleNode("/GoodsReceipt/GoodsReceiptHeader/GoodsReceiptParty/ScheduleParty/SellerParty/Party/PartyID/Identifier/Ident").InnerText;
                        break;

                    case "384":

                        // CREADV - CREDIT NOTE

                        GLNEntidade = XmlDoc.SelectSingleNode("/Invoice/InvoiceHeader/InvoiceParty/BuyerParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoClie = XmlDoc.SelectSingleNode("/Invoice/InvoiceHeader/InvoiceParty/ShipToParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoForn = XmlDoc.SelectSingleNode("Invoice/InvoiceHeader/InvoiceParty/SellerParty/Party/PartyID/Identifier/Ident").InnerText;
                        break;

                    case "380":
                    case "383":
                    case "381":

                        // INVOIC - COMMERCIAL INVOICE

                        GLNEntidade = XmlDoc.SelectSingleNode("/Invoice/InvoiceHeader/InvoiceParty/SellerParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoClie = XmlDoc.SelectSingleNode("/Invoice/InvoiceHeader/InvoiceParty/SellerParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoForn = XmlDoc.SelectSingleNode("/Invoice/InvoiceHeader/InvoiceParty/BuyerParty/Party/PartyID/Identifier/Ident").InnerText;
                        break;

                    case "385":

                        // REMADV - REMITTANCE ADVICE

                        GLNEntidade = XmlDoc.SelectSingleNode("/RemittanceAdvice/RemittanceAdviceHeader/PaymentParty/PayerParty/PartyID/Identifier/Ident").InnerText;
                        GLNContratoClie = XmlDoc.SelectSingleNode("/RemittanceAdvice/RemittanceAdviceHeader/PaymentParty/PayerParty/PartyID/Identifier/Ident").InnerText;
                        GLNContratoForn = XmlDoc.SelectSingleNode("/RemittanceAdvice/RemittanceAdviceHeader/PaymentParty/PayeeParty/Party/PartyID/Identifier/Ident").InnerText;
                        break;

                    case "701":

                        // SLSRPT - DOCUMENTO DE VENDAS

                        GLNEntidade = XmlDoc.SelectSingleNode("/SalesReport/SalesReportHeader/SalesReportParty/BuyerParty/Party/PartyID/Identifier/Ident").InnerText;
                        // The buyer GLN serves as both searched GLN and receiving code, as in the
                        // remittance case.
                        GLNContratoClie = XmlDoc.SelectSingleNode("/SalesReport/SalesReportHeader/SalesReportParty/BuyerParty/Party/PartyID/Identifier/Ident").InnerText;
                        GLNContratoForn = XmlDoc.SelectSingleNode("/SalesReport/SalesReportHeader/SalesReportParty/SellerParty/Party/PartyID/Identifier/Ident").InnerText;
                        break;
                }

                // Procurar a entidade pelo GLNEntidade

                strEntidade = "";

                // An empty GLN here means either an unlisted type code or an empty Ident element;
                // both stop the method before any query runs.
                if (Strings.Len(GLNEntidade) == 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "TTEBSTransB2BXml.DaReferenciaDocumento", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13856, "GCP"));
                }

                Sql = "";
                // First lookup: any client, supplier or other third party whose CodigoGLN equals
                // the buyer or seller GLN and that has a communications record of its own kind.
                Sql = Sql + "SELECT C.Cliente AS Entidade " + "\r\n";
                Sql = Sql + "FROM Clientes C " + "\r\n";
                Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T ON C.Cliente = T.Entidade AND T.TipoEntidade = 'C' " + "\r\n";
                Sql = Sql + "WHERE C.CodigoGLN = '@1@' " + "\r\n";
                // Entities whose communication parameters contain B2BTrataTrans set to 0 are
                // excluded; a NULL XMLParametros also fails a NOT LIKE test in SQL, so such rows
                // are excluded as well.
                Sql = Sql + "AND T.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";
                // UNION removes duplicate rows, so an identical code returned by two of the
                // branches counts as one match.
                Sql = Sql + "UNION " + "\r\n";
                Sql = Sql + "SELECT F.Fornecedor AS Entidade " + "\r\n";
                Sql = Sql + "FROM Fornecedores F " + "\r\n";
                Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T2 ON F.Fornecedor = T2.Entidade AND T2.TipoEntidade = 'F' " + "\r\n";
                Sql = Sql + "WHERE F.CodigoGLN = '@1@' " + "\r\n";
                Sql = Sql + "AND T2.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";
                Sql = Sql + "UNION " + "\r\n";
                Sql = Sql + "SELECT OT.Terceiro AS Entidade " + "\r\n";
                Sql = Sql + "FROM OutrosTerceiros OT " + "\r\n";
                // Other third parties are joined on their own TipoEntidade column instead of a
                // fixed letter, because that table carries the kind of each row itself.
                Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T3 ON OT.Terceiro = T3.Entidade AND T3.TipoEntidade = OT.TipoEntidade " + "\r\n";
                Sql = Sql + "WHERE OT.CodigoGLN = '@1@' " + "\r\n";
                Sql = Sql + "AND T3.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";

                // Formata fills @1@ with the GLN; doubling single quotes keeps a quote inside the
                // GLN from closing the SQL string literal, e.g. O'12 becomes O''12.
                Sql = m_objErpBSO.DSO.Plat.Strings.Formata(Sql, GLNEntidade.Replace("'", "''"));

                objListaEntidade = null;
                objListaEntidade = m_objErpBSO.Consulta(Sql);

                if (objListaEntidade != null)
                {
                    // Only a single row is accepted; zero or several matches leave strEntidade
                    // empty and fall through to the next lookup without recording an error.
                    if (objListaEntidade.NumLinhas() == 1)
                    {
                        strEntidade = m_objErpBSO.DSO.Plat.Utils.FStr(objListaEntidade.Valor("Entidade"));
                    }
                }

                // Se não encontrar a entidade pelo GLNEntidade procurar pelo código interno JM ou pela entidade de recebimento

                if (Strings.Len(strEntidade) == 0)
                {
                    if (Strings.Len(GLNContratoClie) == 0)
                    {
                        // The second and third lookups both need the receiving code, so without it
                        // the search stops with message 13859.
                        throw new Primavera.Platform.Exceptions.ExpectedException(3000, "TTEBSTransB2BXml.DaReferenciaDocumento", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13859, "GCP"));
                    }

                    // Remittance, sales report and the 383 and 381 invoice codes look for a
                    // flagged receiving entity by the receiving GLN; 380 is not in that list and
                    // uses the default internal-code search.
                    switch (strB2BTipoDoc)
                    {
                        case "385":
                        case "383":
                        case "381":
                        case "701":

                            // Receiving-entity search: clients and other third parties whose
                            // CodigoGLN is the receiving GLN and whose receiving flag column
                            // equals 1; suppliers are not searched here.
                            Sql = "";
                            Sql = Sql + "SELECT C.Cliente AS Entidade " + "\r\n";
                            Sql = Sql + "FROM Clientes C " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T ON C.Cliente = T.Entidade AND T.TipoEntidade = 'C' " + "\r\n";
                            Sql = Sql + "WHERE C.CodigoGLN = '@1@' " + "\r\n";
                            // The column name is passed through the @2@ placeholder like a value,
                            // so it is written into the SQL as text; that is why the field's
                            // existence is checked at the start of the method.
                            Sql = Sql + "AND C.@2@ = 1 " + "\r\n"; // CDU_EntidadeRecebimentoJM
                            Sql = Sql + "AND T.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";
                            Sql = Sql + "UNION " + "\r\n";
                            Sql = Sql + "SELECT OT.Terceiro AS Entidade " + "\r\n";
                            Sql = Sql + "FROM OutrosTerceiros OT " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T3 ON OT.Terceiro = T3.Entidade AND T3.TipoEntidade = OT.TipoEntidade " + "\r\n";
                            Sql = Sql + "WHERE OT.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND OT.@2@ = 1 " + "\r\n";  // CDU_EntidadeRecebimentoJM
                            Sql = Sql + "AND T3.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";

                            // Example: a remittance whose payer GLN is 560001 searches CodigoGLN =
                            // '560001' with CDU_EntidadeRecebimentoJM = 1 in clients and other
                            // third parties.
                            Sql = m_objErpBSO.DSO.Plat.Strings.Formata(Sql, GLNContratoClie.Replace("'", "''"), "CDU_EntidadeRecebimentoJM");
                            break;

                        default:
                            //ORDRSP - PURCHASE ORDER RESPONSE MESSAGE FROM THE SELLER/SUPPLIER TO THE BUYER - INTEGRADO AO EDI-DOC
                            //APERAK - APPLICATION ERROR AND ACKNOWLEDGMENT MESSAGE
                            //QALITY - QUALITY SHEET
                            //IFTSTA - INTERNATIONAL MULTIMODAL STATUS REPORT
                            //PROINV - ORDER

                            Sql = "";
                            // Internal-code search: the entity must carry the first GLN as
                            // CodigoGLN and the receiving GLN as its internal code, in any of the
                            // three tables.
                            Sql = Sql + "SELECT C.Cliente AS Entidade " + "\r\n";
                            Sql = Sql + "FROM Clientes C " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T ON C.Cliente = T.Entidade AND T.TipoEntidade = 'C' " + "\r\n";
                            Sql = Sql + "WHERE C.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND C.@2@ = '@3@' " + "\r\n"; // CDU_CodInternoJM
                            Sql = Sql + "AND T.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";
                            Sql = Sql + "UNION " + "\r\n";
                            Sql = Sql + "SELECT F.Fornecedor AS Entidade " + "\r\n";
                            Sql = Sql + "FROM Fornecedores F " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T2 ON F.Fornecedor = T2.Entidade AND T2.TipoEntidade = 'F' " + "\r\n";
                            Sql = Sql + "WHERE F.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND F.@2@ = '@3@' " + "\r\n"; // CDU_CodInternoJM
                            Sql = Sql + "AND T2.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";
                            Sql = Sql + "UNION " + "\r\n";
                            Sql = Sql + "SELECT OT.Terceiro AS Entidade " + "\r\n";
                            Sql = Sql + "FROM OutrosTerceiros OT " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T3 ON OT.Terceiro = T3.Entidade AND T3.TipoEntidade = OT.TipoEntidade " + "\r\n";
                            Sql = Sql + "WHERE OT.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND OT.@2@ = '@3@' " + "\r\n"; // CDU_CodInternoJM
                            Sql = Sql + "AND T3.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";

                            // Example: an order with buyer GLN 560001 and ship-to GLN 560099 looks
                            // for CodigoGLN = '560001' and CDU_CodInternoJM = '560099'.
                            Sql = m_objErpBSO.DSO.Plat.Strings.Formata(Sql, GLNEntidade.Replace("'", "''"), "CDU_CodInternoJM", GLNContratoClie.Replace("'", "''"));
                            break;
                    }

                    objListaEntidade = null;
                    objListaEntidade = m_objErpBSO.Consulta(Sql);

                    if (objListaEntidade != null)
                    {
                        // Unlike the first lookup, no match records message 13861 with the
                        // receiving GLN, to be raised later if the third lookup also fails.
                        if (objListaEntidade.NumLinhas() == 0)
                        {
                            // Não encontrou entidade com o código interno JM definido
                            ErrosDocumentosEntidade = m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13861, "GCP"), GLNContratoClie);
                        }

                        // A single row is taken as the entity, which also makes the third lookup
                        // skip.
                        if (objListaEntidade.NumLinhas() == 1)
                        {
                            // Entidade encontrada pelo GLNEntidade e pelo codInternoJM
                            strEntidade = m_objErpBSO.DSO.Plat.Utils.FStr(objListaEntidade.Valor("Entidade"));
                        }

                        // Several matches record message 13862; no entity is chosen, and the third
                        // lookup then tries to narrow the rows by supplier GLN.
                        if (objListaEntidade.NumLinhas() > 1)
                        {
                            ErrosDocumentosEntidade = m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13862, "GCP"), GLNContratoClie);
                        }
                    }
                    else
                    {
                        // A null result list is treated as a failure of its own and records
                        // message 13860.
                        ErrosDocumentosEntidade = m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13860, "GCP"), GLNContratoClie);
                    }
                }

                // Em último caso procurar a entidade pelo código interno JM com o CodInternoRecebimento associado ao GLNContratoForn

                if (Strings.Len(strEntidade) == 0)
                {
                    // The third lookup needs the seller-side GLN, so without it the method throws
                    // resource 138 of the TTE area, even if an earlier step already recorded a
                    // message.
                    if (Strings.Len(GLNContratoForn) == 0)
                    {
                        throw new Primavera.Platform.Exceptions.ExpectedException(3000, "TTEBSTransB2BXml.DaReferenciaDocumento", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(138, "TTE"));
                    }

                    switch (strB2BTipoDoc)
                    {
                        // The third search adds the seller GLN, compared with CDU_GLNFornecedor,
                        // to the conditions of the second. It tells apart entities that share the
                        // same receiving or internal code but deal with different suppliers.
                        case "385":
                        case "383":
                        case "381":
                        case "701":

                            Sql = "";
                            Sql = Sql + "SELECT C.Cliente AS Entidade " + "\r\n";
                            Sql = Sql + "FROM Clientes C " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T ON C.Cliente = T.Entidade AND T.TipoEntidade = 'C' " + "\r\n";
                            Sql = Sql + "WHERE C.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND C.@2@ = 1 " + "\r\n";  // CDU_EntidadeRecebimentoJM
                            Sql = Sql + "AND C.@3@ = '@4@' " + "\r\n"; // CDU_GLNFornecedor
                            Sql = Sql + "AND T.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";
                            Sql = Sql + "UNION " + "\r\n";
                            Sql = Sql + "SELECT OT.Terceiro AS Entidade " + "\r\n";
                            Sql = Sql + "FROM OutrosTerceiros OT " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T3 ON OT.Terceiro = T3.Entidade AND T3.TipoEntidade = OT.TipoEntidade " + "\r\n";
                            Sql = Sql + "WHERE OT.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND OT.@2@ = 1 " + "\r\n";  // CDU_EntidadeRecebimentoJM
                            Sql = Sql + "AND OT.@3@ = '@4@' " + "\r\n"; // CDU_GLNFornecedor
                            Sql = Sql + "AND T3.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";

                            // Example: receiving GLN 560001 and supplier GLN 560500 give CodigoGLN
                            // = '560001', CDU_EntidadeRecebimentoJM = 1 and CDU_GLNFornecedor =
                            // '560500'.
                            Sql = m_objErpBSO.DSO.Plat.Strings.Formata(Sql, GLNContratoClie.Replace("'", "''"), "CDU_EntidadeRecebimentoJM", "CDU_GLNFornecedor", GLNContratoForn.Replace("'", "''"));
                            break;

                        default:

                            Sql = "";
                            // Same three tables as the second internal-code search; clients and
                            // other third parties must also have the supplier GLN in
                            // CDU_GLNFornecedor, while the supplier branch has no such condition.
                            Sql = Sql + "SELECT C.Cliente AS Entidade " + "\r\n";
                            Sql = Sql + "FROM Clientes C " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T ON C.Cliente = T.Entidade AND T.TipoEntidade = 'C' " + "\r\n";
                            Sql = Sql + "WHERE C.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND C.@2@ = '@3@' " + "\r\n"; // CDU_CodInternoJM
                            Sql = Sql + "AND C.@4@ = '@5@' " + "\r\n"; // CDU_GLNFornecedor
                            Sql = Sql + "AND T.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";
                            Sql = Sql + "UNION " + "\r\n";
                            Sql = Sql + "SELECT F.Fornecedor AS Entidade " + "\r\n";
                            Sql = Sql + "FROM Fornecedores F " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T2 ON F.Fornecedor = T2.Entidade AND T2.TipoEntidade = 'F' " + "\r\n";
                            Sql = Sql + "WHERE F.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND F.@2@ = '@3@' " + "\r\n"; // CDU_CodInternoJM
                            Sql = Sql + "AND T2.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";
                            Sql = Sql + "UNION " + "\r\n";
                            Sql = Sql + "SELECT OT.Terceiro AS Entidade " + "\r\n";
                            Sql = Sql + "FROM OutrosTerceiros OT " + "\r\n";
                            Sql = Sql + "INNER JOIN TransTTEComunicacoesEntidades T3 ON OT.Terceiro = T3.Entidade AND T3.TipoEntidade = OT.TipoEntidade " + "\r\n";
                            Sql = Sql + "WHERE OT.CodigoGLN = '@1@' " + "\r\n";
                            Sql = Sql + "AND OT.@2@ = '@3@' " + "\r\n"; // CDU_CodInternoJM
                            Sql = Sql + "AND OT.@4@ = '@5@' " + "\r\n"; // CDU_GLNFornecedor
                            Sql = Sql + "AND T3.XMLParametros NOT LIKE '%<B2BTrataTrans>0</B2BTrataTrans>%' " + "\r\n";

                            // Five placeholders in order: first GLN, internal-code column,
                            // receiving GLN, supplier-GLN column and supplier GLN; each value has
                            // its quotes doubled.
                            Sql = m_objErpBSO.DSO.Plat.Strings.Formata(Sql, GLNEntidade.Replace("'", "''"), "CDU_CodInternoJM", GLNContratoClie.Replace("'", "''"), "CDU_GLNFornecedor", GLNContratoForn.Replace("'", "''"));
                            break;
                    }

                    objListaEntidade = null;
                    objListaEntidade = m_objErpBSO.Consulta(Sql);

                    if (objListaEntidade != null)
                    {
                        // When this lookup returns no rows, the message left by the second lookup
                        // stays and is raised below.
                        if (objListaEntidade.NumLinhas() == 1)
                        {
                            // Entidade encontrada pelo GLNContratoForn e pelo codInternoJM
                            strEntidade = m_objErpBSO.DSO.Plat.Utils.FStr(objListaEntidade.Valor("Entidade"));
                        }

                        if (objListaEntidade.NumLinhas() > 1)
                        {
                            // Several matches replace the earlier message with this fixed text,
                            // where @1@ is the receiving GLN and @2@ the supplier GLN.
                            ErrosDocumentosEntidade = m_objErpBSO.DSO.Plat.Strings.Formata("Foram encontradas mais do que uma entidade com o código interno JM '@1@' associado ao GLN Contrato Fornecedor '@2@'", GLNContratoClie, GLNContratoForn);
                        }
                    }
                }

                // An entity found by any step wins over a message recorded by an earlier step;
                // only an unresolved search with a recorded message is raised.
                if (Strings.Len(strEntidade) == 0 && Strings.Len(ErrosDocumentosEntidade) > 0)
                {
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "TTEBSTransB2BXml.DaReferenciaDocumento", ErrosDocumentosEntidade);
                }

                s = strEntidade;

                // Limpar variaveis de memoria
                XmlDoc = null;
                objListaEntidade = null;
            }
            catch
            {
                throw;
            }

            return s;
        }

        /// <summary>
        /// Gerar documento XML
        /// </summary>
        /// <param name="strModulo">Módulo</param>
        /// <param name="objDoc">Documento</param>
        /// <param name="strB2BTipoDoc">Código do tipo de documento para trocas B2B</param>
        /// <returns>XML JML</returns>
		public string Doc2Xml(string strModulo, object objDoc, string strB2BTipoDoc)
		{
			string s = "";
            XmlDocument xmlDocOUT = null;
            string strDocId = "";
			string strXmlDocument = "";
            string strMensagemErro = "";

            // Tratamento de Erros
            try
            {
                // Validar parâmetros
                if (strModulo != "V")
                {
                    // Only sales documents are converted; any other module code is logged and
                    // rejected before the document object is touched.
                    strMensagemErro = m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13863, "GCP") + "." + Environment.NewLine;
                    modTTELogMessage.TTELogMessage("EVTEVIO", "BSFormato", "Doc2Xml", strMensagemErro);
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Xml2Doc", strMensagemErro);
                }

                // Logs and rejects the call when VerificaCDUs returns false for this type code,
                // before any state is initialised.
                if (VerificaCDUs(strB2BTipoDoc) == false)
                {
                    strMensagemErro = m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13864, "GCP") + "." + Environment.NewLine;
                    modTTELogMessage.TTELogMessage("EVTEVIO", "BSFormato", "Doc2Xml", strMensagemErro);
                    throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Doc2Xml", strMensagemErro);
                }

                // The cast requires a sales document object; any other type throws
                // InvalidCastException, which the catch below logs and rethrows.
                InicializaDoc2Xml((VndBEDocumentoVenda)objDoc);

                // Both initialisers run before the switch, so each builder is called only after
                // them.
                InicializaUnidades();

                // A new empty document is passed to the builder on each call; a type code not
                // listed below leaves it empty, and the method then returns an empty string.
                xmlDocOUT = new XmlDocument();

                // Consoante o documento geramos o XML correspondente para exportação
                switch (strB2BTipoDoc)
                {
                    case "404":

                        //ASNPS - PURCHASE SALES ADVANCED SHIPPING NOTICE

                        if (ConstroiXmlASN(xmlDocOUT, ref strDocId) == false)
                        {
                            // The builder fills strDocId by reference, so the message template
                            // 13833 can name the document that failed through its @1@ placeholder.
                            strMensagemErro = m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13833, "GCP");
                            modTTELogMessage.TTELogMessage("EVTEVIO", "BSFormato", "Doc2Xml", strMensagemErro);
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Doc2Xml", m_objErpBSO.DSO.Plat.Strings.Formata(strMensagemErro, strDocId));
                        }
                        break;

                    case "380":
                    case "383":
                    case "381":

                        //INVOIC - COMMERCIAL INVOICE

                        if (ConstroiXmlINVOICE(xmlDocOUT, ref strDocId) == false)
                        {
                            // Same failure handling as the shipping notice, for the three invoice
                            // codes that share the invoice builder.
                            strMensagemErro = m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13833, "GCP");
                            modTTELogMessage.TTELogMessage("EVTEVIO", "BSFormato", "Doc2Xml", strMensagemErro);
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Doc2Xml", m_objErpBSO.DSO.Plat.Strings.Formata(strMensagemErro, strDocId));
                        }
                        break;

                    case "407":

                        //ORDERS - ORDER

                        if (ConstroiXMLORDERREQUEST(xmlDocOUT, ref strDocId) == false)
                        {
                            // Same failure handling for the order builder.
                            strMensagemErro = m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(13833, "GCP");
                            modTTELogMessage.TTELogMessage("EVTEVIO", "BSFormato", "Doc2Xml", strMensagemErro);
                            throw new Primavera.Platform.Exceptions.ExpectedException(3000, "_Doc2Xml", m_objErpBSO.DSO.Plat.Strings.Formata(strMensagemErro, strDocId));
                        }
                        break;
                }

                // Alterar o primeiro cabeçalho do XML para:
                // <?xml version="1.0" encoding="ISO-8859-1"?>

                strXmlDocument = Strings.Replace(xmlDocOUT.InnerXml, "<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", 1, -1, Microsoft.VisualBasic.CompareMethod.Binary);
                // The replacement above matches only the bare declaration exactly, case included;
                // a builder that writes no declaration, or one that already names an encoding,
                // gets its text back unchanged. The result is still a .NET string; the new
                // declaration only labels the encoding for whoever writes it out.
                s = strXmlDocument;

                // Limpar variaveis de memoria
                xmlDocOUT = null;
            }
            catch (Exception e)
            {
                // Every failure, including the expected ones raised above, is written to the
                // Windows event log under event id 3001, and throw without an argument then keeps
                // the original exception and its stack trace for the caller.
                System.Diagnostics.EventLog.WriteEntry("PRIMAVERA", "MITANIA | BSFormato | Doc2Xml() | " + e.Message, System.Diagnostics.EventLogEntryType.Error, 3001);
                throw;
            }

            return s;
		}

        #endregion
    }
}
