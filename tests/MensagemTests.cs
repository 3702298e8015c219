/*
 * Tests the format members that take a whole message: finding the entity, reading the order
 * subtype, building treasury documents, rendering notifications, checking totals, checking a
 * document type prefix, and the errors for unknown types and bad XML. Each test opens its own
 * Cenario in a using block and reads samples through Cenario.Mensagem. Errors are compared by
 * ExpectedException message, which is a GCP code, sometimes followed by ': ' and the offending
 * value.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Primavera.Platform.Exceptions;
using TesBE100;
using TTEBE100;
using VndBE100;
using Xunit;

namespace EVTEVIO.Tests
{
    /// <summary>The members that work on a whole message.</summary>
    public class MensagemTests
    {
        /// <summary>
        /// Every listed message type resolves to the same entity, RETALHO, from its own sample.
        /// </summary>
        [Theory]
        [InlineData("406", "406_ChangeOrder.xml")]
        [InlineData("405", "405_GoodsReceipt.xml")]
        [InlineData("384", "384_Invoice.xml")]
        [InlineData("380", "380_Invoice.xml")]
        [InlineData("385", "385_RemittanceAdvice.xml")]
        [InlineData("701", "701_SalesReport.xml")]
        public void EntidadeDeCadaTipoDeMensagem(string tipo, string ficheiro)
        {
            using (Cenario c = new Cenario())
            {
                Assert.Equal("RETALHO", c.Formato.DaReferenciaDocumento(tipo, Cenario.Mensagem(ficheiro)));
            }
        }

        [Fact]
        public void EntidadeComB2BDesligadoFicaDeForaEGLNPartilhadoDecideSePeloCodigoInterno()
        {
            using (Cenario c = new Cenario())
            {
                string encomenda = Cenario.Mensagem("402_Order.xml");
                // After the first value is replaced, the lookup throws code 13861 followed by the
                // second value, which is still as it was in the message.
                Assert.Equal("GCP 13861: 5600000101001", Assert.Throws<ExpectedException>(() => c.Formato.DaReferenciaDocumento("402", encomenda.Replace("5600000100004", "5600000200001"))).Message);
                // When both values are replaced, the lookup succeeds and gives DUPLO2 instead of
                // an error.
                Assert.Equal("DUPLO2", c.Formato.DaReferenciaDocumento("402", encomenda.Replace("5600000100004", "5600000300008").Replace("5600000101001", "5600000302001")));
            }
        }

        [Fact]
        public void SubTipoDaEncomendaNaEMessageEDocumentoDescodificado()
        {
            using (Cenario c = new Cenario())
            {
                string xml = Cenario.Mensagem("402_EMessage.xml");
                // xml is passed by ref and replaced. On return it holds an Order document rather
                // than the envelope, which is why the next lines can load it and read the buyer
                // order number.
                Assert.Equal("NB", c.Formato.DaSubTipoDocumento("402", ref xml));
                XmlDocument encomenda = new XmlDocument();
                encomenda.LoadXml(xml);
                Assert.Equal("PO-4500012345", encomenda.SelectSingleNode("/Order/OrderHeader/OrderNumber/BuyerOrderNumber").InnerText);
            }
        }

        [Fact]
        public void DocumentoDeTesourariaDeClienteEDeFornecedor()
        {
            using (Cenario c = new Cenario())
            {
                string aviso = Cenario.Mensagem("385_RemittanceAdvice.xml");
                // The same advice is read once for a customer (C) and once for a supplier (F). All
                // other arguments are equal, yet account and heading differ: BCO1/RECCLI against
                // CX01/RECFOR.
                TesBEDocumentoTesouraria cliente = (TesBEDocumentoTesouraria)c.Formato.DaDocumentoTesouraria("385", aviso, "B", "TRFR", "A", "C", "RETALHO");
                TesBEDocumentoTesouraria fornecedor = (TesBEDocumentoTesouraria)c.Formato.DaDocumentoTesouraria("385", aviso, "B", "TRFR", "A", "F", "FORNEC");

                // Data is compared by concatenating a DateTime, so both sides use the same
                // current-culture format.
                Assert.Equal("EUR|TRFR|A|M|" + new DateTime(2026, 12, 10, 9, 0, 0), string.Join("|", cliente.Moeda, cliente.Tipodoc, cliente.Serie, cliente.ModuloOrigem, cliente.Data));
                Assert.Equal(1, cliente.Linhas.NumItens);
                TesBELinhaDocumentoTesouraria linha = cliente.Linhas.GetEdita(1);
                // Only Valor is forced to the invariant culture. Its 1832.7 equals 1230 plus
                // 602.7, the amounts received on the two lines that ImportacaoTests settles from
                // this same sample.
                Assert.Equal("TRFR|BCO1|1832.7|RECCLI|TRF-88213|" + new DateTime(2026, 12, 10, 9, 0, 0), string.Join("|", linha.Movimento, linha.Conta, linha.Valor.ToString(System.Globalization.CultureInfo.InvariantCulture), linha.Rubrica, linha.Numero, linha.DataMovimento));
                Assert.Equal("CX01|RECFOR", fornecedor.Linhas.GetEdita(1).Conta + "|" + fornecedor.Linhas.GetEdita(1).Rubrica);
            }
        }

        [Fact]
        public void EstadoDeFaturaComErroEConfirmacaoDeEncomenda()
        {
            using (Cenario c = new Cenario())
            {
                XmlDocument estado = new XmlDocument();
                // Rendering notification N380 with argument 1 gives a MessageStatus that marks the
                // invoice Rejected, with error type, code and note.
                estado.LoadXml(c.Formato.GeraXmlNotificacao(Anfitriao.Notificacao(c.Conexao, "N380"), 1));
                Assert.Equal("6A5B4C3D2E1F00112233445566778899|2026-12-07T10:05:00|Rejected|ERRO|E13966|Unidade KGX sem correspondencia",
                    string.Join("|", new[] { "Reference", "Date", "StatusInformation/Status", "StatusInformation/Error/Type", "StatusInformation/Error/Code", "StatusInformation/Error/Note" }.Select(x => estado.SelectSingleNode("/MessageStatus/" + x).InnerText)));

                XmlDocument confirmacao = new XmlDocument();
                confirmacao.LoadXml(c.Formato.GeraXmlNotificacao(Anfitriao.Notificacao(c.Conexao, "N402"), 1));
                Assert.Equal("7A000402000000000000000000000000|fabrica|retalho|ACK_7A000402000000000000000000000000", string.Join("|", new[] { "MessageId", "SenderId", "ReceiverId", "EDocument/DocumentId" }.Select(x => confirmacao.SelectSingleNode("/EMessage/" + x).InnerText)));
                XmlDocument recibo = new XmlDocument();
                // The acknowledgement is carried in DocumentData as Base64 and is decoded as
                // ISO-8859-1 before it is parsed as a MessageAcknowledgement.
                recibo.LoadXml(Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(confirmacao.SelectSingleNode("/EMessage/EDocument/DocumentData").InnerText)));
                Assert.Equal("5600000100004|7D1F0B9A2C3E4F5061728394A5B6C7D8|20261201T09:35:00+00:00", string.Join("|", new[] { "AcknowledgementLocation", "AcknowledgementReferenceNumber", "AcknowledgementNote" }.Select(x => recibo.SelectSingleNode("/MessageAcknowledgement/" + x).InnerText)));

                // The same N402 rendered with 2 throws exactly Exception, because Assert.Throws
                // checks the exact type, not an ExpectedException, and its message contains code
                // 13953.
                Assert.Contains("GCP 13953", Assert.Throws<Exception>(() => c.Formato.GeraXmlNotificacao(Anfitriao.Notificacao(c.Conexao, "N402"), 2)).Message);
            }
        }

        [Fact]
        public void TotaisDaMensagemConferemOuDaoAviso()
        {
            using (Cenario c = new Cenario())
            {
                string encomenda = Cenario.Mensagem("402_Order.xml"), fatura = Cenario.Mensagem("384_Invoice.xml");
                string serie = "", avisos = "", erros = "";
                object docEncomenda = c.Formato.Xml2Doc("402", encomenda, "V", "ENC", ref serie, "C", "RETALHO", "");
                // serie is emptied again because the previous call could write to it through ref.
                serie = "";
                // The invoice is built, and then validated, by new BSFormato objects given the
                // same motor rather than by c.Formato.
                object docFatura = new BSFormato { ErpBSO = c.Motor }.Xml2Doc("384", fatura, "V", "NC", ref serie, "C", "RETALHO", "");

                // avisos and erros are shared through ref across both checks. After the matching
                // invoice, avisos is still empty.
                Assert.True(new BSFormato { ErpBSO = c.Motor }.ValidaDadosAdicionais("384", docFatura, fatura, ref avisos, ref erros));
                Assert.Equal("", avisos);
                // Raising the stated total from 236.40 to 240.00 still returns true, but adds
                // warning 13956 with the computed total, the currency and the stated total. The
                // computed total is written as 236.4.
                Assert.True(new BSFormato { ErpBSO = c.Motor }.ValidaDadosAdicionais("402", docEncomenda, encomenda.Replace(">236.40<", ">240.00<"), ref avisos, ref erros));
                Assert.Equal("GCP 13956: 236.4 | EUR | 240", avisos);
            }
        }

        [Fact]
        public void ContemTipoDocSoQuandoComecaPorUmTipoDeDocumentoDeVenda()
        {
            using (Cenario c = new Cenario())
            {
                // FAA118 passes because it begins with FA, a sales type used in the imports;
                // XYA118 does not.
                Assert.True(c.Formato.ContemTipoDoc("FAA118"));
                Assert.False(c.Formato.ContemTipoDoc("XYA118"));
            }
        }

        [Fact]
        public void TipoDesconhecidoXmlInvalidoENoEmFalta()
        {
            using (Cenario c = new Cenario())
            {
                string aviso = Cenario.Mensagem("385_RemittanceAdvice.xml");
                Func<string, string, string> tesouraria = (tipo, xml) => Assert.Throws<ExpectedException>(() => c.Formato.DaDocumentoTesouraria(tipo, xml, "B", "TRFR", "A", "C", "RETALHO")).Message;
                // Type 999 gives 14122 with the type appended; truncated XML gives 14123; renaming
                // the payment-mean element gives 14126.
                Assert.Equal("GCP 14122: 999", tesouraria("999", aviso));
                Assert.Equal("GCP 14123", tesouraria("385", "<RemittanceAdvice>"));
                Assert.Equal("GCP 14126", tesouraria("385", aviso.Replace("PaymentMeanCodedOther", "OutroMeio")));

                // Type 999 with a valid advice fails with 13856, while type 402 with text that is
                // not XML fails with 13855.
                Assert.Equal("GCP 13856", Assert.Throws<ExpectedException>(() => c.Formato.DaReferenciaDocumento("999", aviso)).Message);
                Assert.Equal("GCP 13855", Assert.Throws<ExpectedException>(() => c.Formato.DaReferenciaDocumento("402", "nada")).Message);
                string emessage = Cenario.Mensagem("402_EMessage.xml");
                // For type 405 the subtype of an EMessage is empty, and the ref argument is not
                // checked afterwards.
                Assert.Equal("", c.Formato.DaSubTipoDocumento("405", ref emessage));
                string avisos = "", erros = "";
                // A null document with a bare Order throws 13955 rather than returning false.
                Assert.Equal("GCP 13955", Assert.Throws<ExpectedException>(() => c.Formato.ValidaDadosAdicionais("402", null, "<Order>", ref avisos, ref erros)).Message);
            }
        }
    }
}
