/*
 * Runs Xml2Doc on each sample message type and checks the header fields and lines of the ERP
 * document it returns. Each result is cast to the type that its module letter gives: V to a sales
 * document, C to a purchase document, M to a settlement document. Each test opens its own Cenario
 * in a using block, so the Cenario is disposed when the test ends. Importa fixes the party
 * arguments to entity RETALHO of type C. Linhas flattens all lines into one string, so a single
 * assertion checks every line in order.
 */
using System;
using System.Linq;
using CctBE100;
using CmpBE100;
using Primavera.Platform.Exceptions;
using StdBE100;
using VndBE100;
using Xunit;

namespace EVTEVIO.Tests
{
    /// <summary>The import builders that the plug-in already had, each on its example message.</summary>
    public class ImportacaoTests
    {
        /// <summary>
        /// Xml2Doc takes the series by ref, so each call gets a fresh empty local, and whatever it
        /// writes back is dropped.
        /// </summary>
        private static object Importa(Cenario c, string tipo, string xml, string modulo, string tipoDoc)
        {
            string serie = "";
            return c.Formato.Xml2Doc(tipo, xml, modulo, tipoDoc, ref serie, "C", "RETALHO", "");
        }

        private static string Linhas<T>(DocumentoErp<T> doc) where T : LinhaDocumentoErp
        {
            return string.Join(" ; ", Enumerable.Range(1, doc.Linhas.NumItens).Select(doc.Linhas.GetEdita).Select(l => string.Join("|", l.Artigo, l.Quantidade, l.Unidade, l.PrecUnit, l.B2BNumLinhaOrig)));
        }

        [Fact]
        public void RecepcaoDaUmaGuiaComAsQuantidadesRecebidas()
        {
            using (Cenario c = new Cenario())
            {
                // A goods receipt of type 405 enters sales as GR, and its buyer order number fills
                // both Referencia and Requisicao.
                VndBEDocumentoVenda doc = (VndBEDocumentoVenda)Importa(c, "405", Cenario.Mensagem("405_GoodsReceipt.xml"), "V", "GR");

                Assert.Equal("PO-4500012345|PO-4500012345|5600000101001", string.Join("|", doc.Referencia, doc.Requisicao, doc.CamposUtil["CDU_CodJMLocalEntrega"].Valor));
                Assert.Equal(new DateTime(2026, 12, 6, 16, 20, 0), doc.DataDoc);
                // On both receipt lines the price and the original line number come out as 0,
                // while the quantities are filled.
                Assert.Equal("DET-3L|23|UN|0|0 ; BAT-GRANEL|250|KG|0|0", Linhas(doc));
            }
        }

        [Fact]
        public void FaturaEntraEmVendasComOCertificado()
        {
            using (Cenario c = new Cenario())
            {
                VndBEDocumentoVenda doc = (VndBEDocumentoVenda)Importa(c, "380", Cenario.Mensagem("380_Invoice.xml"), "V", "FA");

                Assert.Equal("RT-2026-0451|EUR|1234", string.Join("|", doc.Referencia, doc.Moeda, doc.Certificado));
                Assert.Equal("DET-3L|12|UN|4.85|10 ; BAT-GRANEL|100|KG|0.48|20", Linhas(doc));
                Assert.Equal("Campanha Natal", doc.Linhas.GetEdita(1).CamposUtil["CDU_GeneralNoteJM"].Valor);
            }
        }

        [Fact]
        public void NotaDeCreditoEntraEmComprasComOCertificado()
        {
            using (Cenario c = new Cenario())
            {
                // A credit note of type 381 enters purchases as VNC, and its number fills both
                // RefDocOrig and NumDocExterno.
                CmpBEDocumentoCompra doc = (CmpBEDocumentoCompra)Importa(c, "381", Cenario.Mensagem("381_Invoice.xml"), "C", "VNC");

                Assert.Equal("RT-2026-0452|RT-2026-0452|1234", string.Join("|", doc.RefDocOrig, doc.NumDocExterno, doc.Certificado));
                Assert.Equal("DET-3L|2|UN|4.85|10 ; BAT-GRANEL|5|KG|0.48|20", Linhas(doc));
            }
        }

        [Fact]
        public void AvisoDeCreditoEntraEmVendas()
        {
            using (Cenario c = new Cenario())
            {
                VndBEDocumentoVenda doc = (VndBEDocumentoVenda)Importa(c, "384", Cenario.Mensagem("384_Invoice.xml"), "V", "NC");

                Assert.Equal("CA-2026-0098|5600000101001", string.Join("|", doc.Referencia, doc.CamposUtil["CDU_CodJMLocalEntrega"].Valor));
                Assert.Equal("DET-3L|2|UN|4.85|10 ; BAT-GRANEL|5|KG|0.48|20", Linhas(doc));
            }
        }

        [Fact]
        public void AvisoDePagamentoLiquidaOsPendentesDosDocumentos()
        {
            using (Cenario c = new Cenario())
            {
                CctBEDocumentoLiq doc = (CctBEDocumentoLiq)Importa(c, "385", Cenario.Mensagem("385_RemittanceAdvice.xml"), "M", "RE");

                Assert.Equal(new DateTime(2026, 12, 10, 9, 0, 0), doc.DataDoc);
                // Lines are formatted with the invariant culture, so amounts keep a dot. Both
                // lines settle instalment 1 and stay PEND. The second line pairs 602.7 received
                // with a 12.3 discount.
                Assert.Equal("V FA A/118 1 PEND 1230 0 ; V FA A/125 1 PEND 602.7 12.3", string.Join(" ; ", Enumerable.Range(1, doc.Linhas.NumItens).Select(doc.Linhas.GetEdita).Select(l =>
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}/{3} {4} {5} {6} {7}", l.Modulo, l.TipoDoc, l.Serie, l.NumDoc, l.NumPrestacao, l.Estado, l.ValorRec, l.DescontoRec))));
            }
        }

        [Fact]
        public void RelatorioDeVendasPoeOsArtigosDepoisDasDatasDeValidade()
        {
            using (Cenario c = new Cenario())
            {
                VndBEDocumentoVenda doc = (VndBEDocumentoVenda)Importa(c, "701", Cenario.Mensagem("701_SalesReport.xml"), "V", "FA");

                Assert.Equal("SR-2026-48|CON", string.Join("|", doc.Referencia, doc.CamposUtil["CDU_TipoFacturaJM"].Valor));
                Assert.Equal(4, doc.Linhas.NumItens);
                Assert.Equal("60|60", doc.Linhas.GetEdita(1).TipoLinha + "|" + doc.Linhas.GetEdita(2).TipoLinha);
                Assert.StartsWith("Data Inicial:", doc.Linhas.GetEdita(1).Descricao);
                Assert.Equal("|0||0|0 ; |0||0|0 ; DET-3L|36|UN|4.85|1 ; BAT-GRANEL|120.5|KG|0.48|2", Linhas(doc));

                // An item with no quantity and no unit price gets 0 for both, not the previous item's.
                string xml = Cenario.Mensagem("701_SalesReport.xml").Replace("<QuantityValue>120.5</QuantityValue>", "").Replace("<UnitPriceValue>0.480</UnitPriceValue>", "");
                // The same Cenario is reused for a second import of the edited message.
                doc = (VndBEDocumentoVenda)Importa(c, "701", xml, "V", "FA");
                Assert.Equal("|0||0|0 ; |0||0|0 ; DET-3L|36|UN|4.85|1 ; BAT-GRANEL|0|KG|0|2", Linhas(doc));
            }
        }

        [Fact]
        public void FaturaComArtigoSemCorrespondenciaFalha()
        {
            using (Cenario c = new Cenario())
            {
                // Replacing one article code with 999999 leaves an item with no match.
                string xml = Cenario.Mensagem("380_Invoice.xml").Replace("<PartID>100871</PartID>", "<PartID>999999</PartID>");
                ExpectedException erro = Assert.Throws<ExpectedException>(() => Importa(c, "380", xml, "V", "FA"));
                // Source names the builder that threw, and the message joins the entity and the
                // unmatched code with ' | '.
                Assert.Equal("_ConstroiDocumentoDEBITNOTE", erro.Source);
                Assert.Contains("RETALHO | 999999", erro.Message);
            }
        }
    }
}
