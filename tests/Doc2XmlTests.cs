/*
 * Exports stored sales documents through the format's Doc2Xml and checks the XML written for
 * invoices (380), credit notes (381), shipping notices (404) and order proposals (407), reading
 * single values by XPath. Each document is found by type, series and number through
 * Anfitriao.IdDocumento and loaded with EditaID before export. The invoice test also feeds its own
 * output back through Xml2Doc and compares the lines field by field. The proposal tests follow the
 * counter kept in TDU_TTE_LIMITES_CRP, which export of a stored order advances and which makes
 * export fail at its maximum.
 */
using System.Linq;
using System.Xml;
using Primavera.Platform.Exceptions;
using VndBE100;
using Xunit;

namespace EVTEVIO.Tests
{
    public class Doc2XmlTests
    {
        /// <summary>
        /// Module is V; tipo is the B2B document type to write, and numDoc is passed to IdDocumento
        /// as text.
        /// </summary>
        private static string Exporta(Cenario c, string tipo, string tipoDoc, string serie, int numDoc)
        {
            return c.Formato.Doc2Xml("V", c.Motor.Vendas.Documentos.EditaID(Anfitriao.IdDocumento(c.Conexao, tipoDoc, serie, numDoc.ToString())), tipo);
        }

        /// <summary>
        /// Loads the exported text into a DOM for XPath queries; text that is not well-formed XML
        /// throws here and fails the test.
        /// </summary>
        private static XmlDocument Le(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void FaturaLevaOsValoresDoDocumentoEVoltaAEntrarComAsMesmasLinhas()
        {
            using (Cenario c = new Cenario())
            {
                string xml = Exporta(c, "380", "FA", "A", 130);
                XmlDocument fatura = Le(xml);

                // The raw text must begin with the XML declaration naming ISO-8859-1 as its
                // encoding.
                Assert.StartsWith("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", xml);
                Assert.Equal("FA A/130", fatura.SelectSingleNode("/Invoice/InvoiceHeader/InvoiceNumber/Reference/RefNum").InnerText);
                // Dates are written as year, month and day run together, a T, the time with
                // seconds and an offset of +00:00.
                Assert.Equal("20261206T18:00:00+00:00", fatura.SelectSingleNode("/Invoice/InvoiceHeader/InvoiceIssueDate").InnerText);
                Assert.Equal("PO-4500012345", fatura.SelectSingleNode("//PurchaseOrderNumber/Reference/RefNum").InnerText);
                Assert.Equal("CommercialInvoice", fatura.SelectSingleNode("//InvoiceTypeCoded").InnerText);
                Assert.Equal("EUR", fatura.SelectSingleNode("//InvoiceCurrency/Currency/CurrencyCoded").InnerText);
                Assert.Equal("5600000100004", fatura.SelectSingleNode("//BuyerParty/Party/PartyID/Identifier/Ident").InnerText);
                Assert.Equal("5601234000009", fatura.SelectSingleNode("//SellerParty/Party/PartyID/Identifier/Ident").InnerText);
                Assert.Equal("5600000101001", fatura.SelectSingleNode("//ShipToParty/Party/PartyID/Identifier/Ident").InnerText);
                // An invoice that refers to no other document has no ListOfRelatedInvoiceRef
                // element at all, rather than an empty one.
                Assert.Null(fatura.SelectSingleNode("//ListOfRelatedInvoiceRef"));
                Assert.Equal("2", fatura.SelectSingleNode("/Invoice/InvoiceSummary/NumberOfLines").InnerText);
                // Amounts are written with a dot and two decimals.
                Assert.Equal("271.57", fatura.SelectSingleNode("//TotalAmountPayable/MonetaryValue/MonetaryAmount").InnerText);
                // The predicate picks, among the summary Tax entries, the one whose other-type
                // identifier is ECO01, and expects its amount.
                Assert.Equal("1.20", fatura.SelectSingleNode("/Invoice/InvoiceSummary/ListOfTaxSummary/TaxSummary/Tax[TaxTypeCodedOther/Identifier/Ident='ECO01']/TaxAmount").InnerText);
                XmlNodeList linhas = fatura.SelectNodes("//ListOfInvoiceItemDetail/InvoiceItemDetail");
                Assert.Equal(2, linhas.Count);
                // Each line string is buyer line number, seller part, buyer part, standard product
                // code, quantity with three decimals, unit code, unit price with three decimals
                // and tax percent with two.
                Assert.Equal("10|DET-3L|100234|5601234567892|24.000|EA|4.850|23.00", Linha(linhas[0]));
                Assert.Equal("20|BAT-GRANEL|100871|5601234567908|250.000|KGM|0.480|6.00", Linha(linhas[1]));
                // The first line's second Tax element carries 1.20, the same amount as the ECO01
                // summary entry.
                Assert.Equal("1.20", linhas[0].SelectSingleNode("InvoicePricingDetail/Tax[2]/TaxAmount").InnerText);

                string serie = "";
                // Reimports the exported text as an FA document for RETALHO, then reloads FA
                // A/130, so the loop compares item, quantity, unit, unit price, VAT rate and
                // original line number of each line between source and round trip.
                VndBEDocumentoVenda lida = (VndBEDocumentoVenda)c.Formato.Xml2Doc("380", xml, "V", "FA", ref serie, "C", "RETALHO", "");
                Assert.Equal(2, lida.Linhas.NumItens);
                VndBEDocumentoVenda exportada = c.Motor.Vendas.Documentos.EditaID(Anfitriao.IdDocumento(c.Conexao, "FA", "A", "130"));
                for (int i = 1; i <= 2; i++)
                {
                    VndBELinhaDocumentoVenda original = exportada.Linhas.GetEdita(i);
                    VndBELinhaDocumentoVenda linha = lida.Linhas.GetEdita(i);
                    // Assert.Equal on two object arrays compares them element by element, so one
                    // differing field fails the whole line.
                    Assert.Equal(new object[] { original.Artigo, original.Quantidade, original.Unidade, original.PrecUnit, original.TaxaIva, original.B2BNumLinhaOrig },
                                 new object[] { linha.Artigo, linha.Quantidade, linha.Unidade, linha.PrecUnit, linha.TaxaIva, linha.B2BNumLinhaOrig });
                }
            }
        }

        /// <summary>
        /// Six paths under InvoiceBaseItemDetail are read first, then the unit price and the first
        /// Tax's percent from InvoicePricingDetail; a missing node makes SelectSingleNode return
        /// null and InnerText throw, failing the test.
        /// </summary>
        private static string Linha(XmlNode linha)
        {
            return string.Join("|", new[] { "LineItemNum/BuyerLineItemNum", "ItemIdentifiers/PartNumbers/SellerPartNumber/PartNum/PartID", "ItemIdentifiers/PartNumbers/BuyerPartNumber/PartNum/PartID",
                "ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier", "TotalQuantity/Quantity/QuantityValue", "TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded" }
                .Select(x => linha.SelectSingleNode("InvoiceBaseItemDetail/" + x).InnerText)
                .Concat(new[] { linha.SelectSingleNode("InvoicePricingDetail/ListOfPrice/Price/UnitPrice/UnitPriceValue").InnerText, linha.SelectSingleNode("InvoicePricingDetail/Tax/TaxPercent").InnerText }));
        }

        [Fact]
        public void NotaDeCreditoRefereODocumentoDevolvido()
        {
            using (Cenario c = new Cenario())
            {
                // Credit note NC A/7 must point back to FA A/130 through its related invoice
                // reference.
                XmlDocument nota = Le(Exporta(c, "381", "NC", "A", 7));
                Assert.Equal("CreditNoteGoodsAndServices", nota.SelectSingleNode("//InvoiceTypeCoded").InnerText);
                Assert.Equal("FA A/130", nota.SelectSingleNode("//ListOfRelatedInvoiceRef/RelatedInvoiceRef/InvoiceNumber/Reference/RefNum").InnerText);
            }
        }

        [Fact]
        public void FaturaDeClienteSemGLNFalhaComAMensagemDoConstrutor()
        {
            using (Cenario c = new Cenario())
            {
                // The message is checked whole, with both prefixed codes ahead of SEMGLN, so any
                // change in how the error is wrapped fails this test.
                ExpectedException erro = Assert.Throws<ExpectedException>(() => Exporta(c, "380", "FA", "A", 131));
                Assert.Equal("GCP 13833: GCP 13876: SEMGLN", erro.Message);
            }
        }

        [Fact]
        public void AvisoDeExpedicaoLevaOsValoresDaGuia()
        {
            using (Cenario c = new Cenario())
            {
                XmlDocument aviso = Le(Exporta(c, "404", "GR", "A", 1));

                Assert.Equal("GR A/1", aviso.SelectSingleNode("/AdvanceShipmentNotice/ASNHeader/ASNNumber/Reference/RefNum").InnerText);
                Assert.Equal("20261204T07:00:00+00:00", aviso.SelectSingleNode("//ASNIssueDate").InnerText);
                Assert.Equal("20261205T08:15:00+00:00", aviso.SelectSingleNode("//ASNDates/DeliveryDate").InnerText);
                Assert.Equal("PO-4500012345", aviso.SelectSingleNode("//ASNOrderNumber/BuyerOrderNumber").InnerText);
                // The notice type is written as other-coded text, DeliveryNote.
                Assert.Equal("DeliveryNote", aviso.SelectSingleNode("//ASNType/ASNTypeCodedOther").InnerText);
                // Buyer, seller and ship-to identifiers are read from under OrderParty and joined
                // in that order.
                Assert.Equal("5600000100004|5601234000009|5600000101001", string.Join("|", new[] { "BuyerParty", "SellerParty", "ShipToParty" }.Select(p => aviso.SelectSingleNode("//OrderParty/" + p + "/Party/PartyID/Identifier/Ident").InnerText)));
                Assert.Equal("2", aviso.SelectSingleNode("//ASNSummary/NumberOfLines").InnerText);
                XmlNodeList linhas = aviso.SelectNodes("//ListOfASNItemDetail/ASNItemDetail/ASNBaseItemDetail");
                Assert.Equal(2, linhas.Count);
                Assert.Equal("10|DET-3L|24.000|EA|2.000|CT", LinhaAviso(linhas[0]));
                Assert.Equal("20|BAT-GRANEL|250.000|KGM|250.000|KGM", LinhaAviso(linhas[1]));
                // The second line has no ListOfItemReferences element.
                Assert.Null(linhas[1].SelectSingleNode("ListOfItemReferences"));
            }
        }

        /// <summary>
        /// Unlike Linha, these paths are relative to ASNBaseItemDetail itself, since the caller
        /// already selected that node.
        /// </summary>
        private static string LinhaAviso(XmlNode linha)
        {
            return string.Join("|", new[] { "LineItemNum/BuyerLineItemNum", "ItemIdentifiers/PartNumbers/SellerPartNumber/PartNum/PartID", "TotalQuantity/Quantity/QuantityValue", "TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded",
                "ListOfQuantityCoded/QuantityCoded/QuantityValue", "ListOfQuantityCoded/QuantityCoded/UnitOfMeasurement/UOMCoded" }.Select(x => linha.SelectSingleNode(x).InnerText));
        }

        [Fact]
        public void AvisoDeExpedicaoDeClienteSemGLNFalha()
        {
            using (Cenario c = new Cenario())
            {
                // Guide GR A/2 fails with the same nested message as the invoice without GLN.
                Assert.Equal("GCP 13833: GCP 13876: SEMGLN", Assert.Throws<ExpectedException>(() => Exporta(c, "404", "GR", "A", 2)).Message);
            }
        }

        /// <summary>
        /// Reads CDU_UltimoNumero with no WHERE clause; ExecuteScalar gives the first column of the
        /// first row returned, converted to text for comparison with the XML.
        /// </summary>
        private static string UltimoNumero(Cenario c)
        {
            return System.Convert.ToString(new Mono.Data.Sqlite.SqliteCommand("SELECT CDU_UltimoNumero FROM TDU_TTE_LIMITES_CRP", c.Conexao).ExecuteScalar());
        }

        [Fact]
        public void PropostaDeEncomendaNumeradaPeloContadorQueSoAvancaComDocumentoGravado()
        {
            using (Cenario c = new Cenario())
            {
                // nova is a second copy of order ENC A/7 given a different ID; exporting it shows
                // the next number 1001 but leaves the counter at 1000.
                VndBEDocumentoVenda gravada = c.Motor.Vendas.Documentos.EditaID(Anfitriao.IdDocumento(c.Conexao, "ENC", "A", "7"));
                VndBEDocumentoVenda nova = c.Motor.Vendas.Documentos.EditaID(gravada.ID);
                nova.ID = "{00000000-0000-0000-0000-000000000001}";

                XmlDocument naoGravada = Le(c.Formato.Doc2Xml("V", nova, "407"));
                Assert.Equal("1001", naoGravada.SelectSingleNode("//BuyerOrderRequestNumber").InnerText);
                Assert.Equal("1000", UltimoNumero(c));

                // Exporting the stored order gives the same 1001, now moves the counter to it and
                // writes it into the order's Referencia, read back through a fresh EditaID.
                XmlDocument proposta = Le(c.Formato.Doc2Xml("V", gravada, "407"));
                Assert.Equal("1001", proposta.SelectSingleNode("/OrderRequest/OrderRequestHeader/OrderRequestNumber/BuyerOrderRequestNumber").InnerText);
                Assert.Equal("1001", UltimoNumero(c));
                Assert.Equal("1001", c.Motor.Vendas.Documentos.EditaID(gravada.ID).Referencia);
                Assert.Equal("20261216T08:00:00+00:00", proposta.SelectSingleNode("//OrderDates/RequestedDeliverByDate").InnerText);
                Assert.Equal("5600000100004|5601234000009|5600000101001", string.Join("|", new[] { "BuyerParty", "SellerParty", "ShipToParty" }.Select(p => proposta.SelectSingleNode("//OrderRequestParty/" + p + "/Party/PartyID/Identifier/Ident").InnerText)));
                XmlNodeList linhas = proposta.SelectNodes("//ListOfItemDetail/ItemDetail");
                Assert.Equal(2, linhas.Count);
                // Each proposal line gives its line number, standard product code, quantity and
                // unit, then the package reference quantity and unit; here lines are numbered 1
                // and 2, not 10 and 20.
                Assert.Equal("1|100234|2.000|CT|12.000|EA", LinhaProposta(linhas[0]));
                Assert.Equal("2|100990|96.000|EA|1.000|EA", LinhaProposta(linhas[1]));
                Assert.Equal("2", proposta.SelectSingleNode("//OrderSummary/NumberOfLines").InnerText);
            }
        }

        private static string LinhaProposta(XmlNode linha)
        {
            return string.Join("|", new[] { "BaseItemDetail/LineItemNum/BuyerLineItemNum", "BaseItemDetail/ItemIdentifiers/PartNumbers/StandardPartNumber/ProductIdentifierCoded/ProductIdentifier", "BaseItemDetail/TotalQuantity/Quantity/QuantityValue",
                "BaseItemDetail/TotalQuantity/Quantity/UnitOfMeasurement/UOMCoded", "DeliveryDetail/ItemPackagingReference/PackageReference/Quantity/QuantityValue", "DeliveryDetail/ItemPackagingReference/PackageReference/Quantity/UnitOfMeasurement/UOMCoded" }.Select(x => linha.SelectSingleNode(x).InnerText));
        }

        [Fact]
        public void PropostaDeEncomendaComOContadorNoLimiteFalha()
        {
            using (Cenario c = new Cenario())
            {
                // Sets the counter to its maximum so that export has no number left to give; the
                // expected message names the table.
                c.Sql("UPDATE TDU_TTE_LIMITES_CRP SET CDU_UltimoNumero = CDU_LimiteMaximo");
                ExpectedException erro = Assert.Throws<ExpectedException>(() => Exporta(c, "407", "ENC", "A", 7));
                Assert.Equal("GCP 13833: O valor da referência é superior ao limite maximo indicado na tabela TDU_TTE_LIMITES_CRP!", erro.Message);
            }
        }
    }
}
