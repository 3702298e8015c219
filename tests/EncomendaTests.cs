/*
 * Imports 402 order messages through Xml2Doc as ENC sales orders for customer RETALHO and checks
 * the header, delivery user fields, lines and line user fields taken from the message. Variants
 * are built by editing the sample text with Replace, and some tests first change the database
 * through Cenario.Sql. Failures are expected as ExpectedException, and the Source of one names the
 * routine that builds the order.
 */
using System;
using Primavera.Platform.Exceptions;
using VndBE100;
using Xunit;

namespace EVTEVIO.Tests
{
    public class EncomendaTests
    {
        private static VndBEDocumentoVenda Importa(Cenario c, string xml)
        {
            string serie = "";
            // Same call shape as the change-order import, with B2B type 402.
            return (VndBEDocumentoVenda)c.Formato.Xml2Doc("402", xml, "V", "ENC", ref serie, "C", "RETALHO", "");
        }

        private static string Linha(VndBELinhaDocumentoVenda l)
        {
            // Joins item, quantity, unit, unit price, VAT code and original buyer line number with
            // '|'.
            return string.Join("|", l.Artigo, l.Quantidade, l.Unidade, l.PrecUnit, l.CodIva, l.B2BNumLinhaOrig);
        }

        [Fact]
        public void EncomendaDaUmaEncomendaDeVendaComOsValoresDaMensagem()
        {
            using (Cenario c = new Cenario())
            {
                string xml = Cenario.Mensagem("402_Order.xml");
                VndBEDocumentoVenda doc = Importa(c, xml);

                Assert.Equal("C|RETALHO|ENC|A|PO-4500012345", string.Join("|", doc.TipoEntidade, doc.Entidade, doc.Tipodoc, doc.Serie, doc.Referencia));
                Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), doc.DataDoc);
                Assert.Equal(new DateTime(2026, 12, 5, 8, 0, 0), doc.DataHoraDescarga);
                // Delivery point code, name, address, postcode and locality are written to header
                // user fields.
                Assert.Equal("5600000101001|Loja Centro|Rua Direita 10|1000-001|Lisboa", string.Join("|", doc.CamposUtil["CDU_CodJMLocalEntrega"].Valor, doc.CamposUtil["CDU_NomeEntrega"].Valor,
                    doc.CamposUtil["CDU_MoradaEntrega"].Valor, doc.CamposUtil["CDU_CodPostalEntrega"].Valor, doc.CamposUtil["CDU_LocalCodPostalEntrega"].Valor));
                // A new order starts with change number and change order at 0 and change date
                // equal to the document date.
                Assert.Equal("0|0|" + doc.DataDoc, string.Join("|", doc.CamposUtil["CDU_NumeroAlteracaoJM"].Valor, doc.CamposUtil["CDU_OrdemAlteracaoJM"].Valor, doc.CamposUtil["CDU_DataAlteracaoJM"].Valor));
                Assert.Equal(2, doc.Linhas.NumItens);
                Assert.Equal("DET-3L|24|UN|4.85|23|10", Linha(doc.Linhas.GetEdita(1)));
                // The first line's general note and its packaging quantity and unit go to line
                // user fields.
                Assert.Equal("Entregar de manha|2|CT", string.Join("|", doc.Linhas.GetEdita(1).CamposUtil["CDU_GeneralNoteJM"].Valor, doc.Linhas.GetEdita(1).CamposUtil["CDU_QuantEmbalagens"].Valor, doc.Linhas.GetEdita(1).CamposUtil["CDU_UMQuantEmbalagens"].Valor));
                // The VAT code is kept as text, so the second line shows 06 with its leading zero.
                Assert.Equal("BAT-GRANEL|250|KG|0.48|06|20", Linha(doc.Linhas.GetEdita(2)));

                // Both ref strings start as x, so the assert after the call proves
                // ValidaDadosAdicionais set them both to empty.
                string avisos = "x", erros = "x";
                // A second BSFormato is built here with only ErpBSO set to the test's engine.
                Assert.True(new BSFormato { ErpBSO = c.Motor }.ValidaDadosAdicionais("402", doc, xml, ref avisos, ref erros));
                Assert.Equal("", avisos + erros);
            }
        }

        [Fact]
        public void ItemSemArtigoFalhaComAMensagemQueONomeia()
        {
            using (Cenario c = new Cenario())
            {
                // Replaces buyer part 100871 with 999999, which the test expects to match no item,
                // and expects the message to name entity and code as "RETALHO | 999999".
                string xml = Cenario.Mensagem("402_Order.xml").Replace("<PartID>100871</PartID>", "<PartID>999999</PartID>");
                ExpectedException erro = Assert.Throws<ExpectedException>(() => Importa(c, xml));
                Assert.Equal("_ConstroiDocumentoORDER", erro.Source);
                Assert.Contains("RETALHO | 999999", erro.Message);
            }
        }

        [Fact]
        public void NumerosDeLinhaFicamUnicosEmCadaDocumento()
        {
            using (Cenario c = new Cenario())
            {
                // Gives the second item the same buyer line number 10 as the first; the import
                // moves it to 11, and doing so twice shows the number is settled within each
                // document, not carried over between imports.
                string xml = Cenario.Mensagem("402_Order.xml").Replace("<BuyerLineItemNum>20</BuyerLineItemNum>", "<BuyerLineItemNum>10</BuyerLineItemNum>");
                Assert.Equal(11, Importa(c, xml).Linhas.GetEdita(2).B2BNumLinhaOrig);
                Assert.Equal(11, Importa(c, xml).Linhas.GetEdita(2).B2BNumLinhaOrig);
            }
        }

        [Fact]
        public void ItemNaUnidadeAlternativaDaEntidadeFicaNaUnidadeBase()
        {
            using (Cenario c = new Cenario())
            {
                // Registers DET-3L for RETALHO in TransTTEEntidadesUNIntegracao, then sends that
                // item as 2 CT at 58.200 instead of 24 EA at 4.850.
                c.Sql("INSERT INTO TransTTEEntidadesUNIntegracao (TipoEntidade, Entidade, Artigo) VALUES ('C', 'RETALHO', 'DET-3L')");
                string xml = Cenario.Mensagem("402_Order.xml").Replace("<QuantityValue>24</QuantityValue><UnitOfMeasurement><UOMCoded>EA</UOMCoded>", "<QuantityValue>2</QuantityValue><UnitOfMeasurement><UOMCoded>CT</UOMCoded>")
                    .Replace("<UnitPriceValue>4.850</UnitPriceValue>", "<UnitPriceValue>58.200</UnitPriceValue>");
                VndBELinhaDocumentoVenda linha = Importa(c, xml).Linhas.GetEdita(1);

                // The line still comes out as 24 UN at 4.85, so quantity and price are brought
                // back to the base unit: 2 times 12 is 24 and 58.20 divided by 12 is 4.85; the
                // alternative unit CX, its quantity 2 and the factor 12 are kept in line user
                // fields.
                Assert.Equal("DET-3L|24|UN|4.85|23|10", Linha(linha));
                Assert.Equal("CX|2|12", string.Join("|", linha.CamposUtil["CDU_UnidadeAlternativa"].Valor, linha.CamposUtil["CDU_QuantidadeAlternativa"].Valor, linha.CamposUtil["CDU_FactorConversaoAlternativa"].Valor));
            }
        }
    }
}
