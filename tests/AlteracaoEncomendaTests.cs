/*
 * Checks that a 406 message imported through the format's Xml2Doc, as an ENC sales document for
 * customer RETALHO, comes out as the earlier order with the change applied. Each test builds its
 * own Cenario, disposes it at the end, and reads the sample change message, editing its text with
 * Replace to build variants. The assertions cover the header and its change user fields, the lines
 * that remain and their order, and the exceptions raised when the referenced order cannot take the
 * change.
 */
using System;
using Primavera.Platform.Exceptions;
using VndBE100;
using Xunit;

namespace EVTEVIO.Tests
{
    public class AlteracaoEncomendaTests
    {
        /// <summary>
        /// Imports as B2B type 406 into module V, document type ENC, entity type C and entity
        /// RETALHO; serie goes by ref and starts empty, and the result is cast because Xml2Doc
        /// returns object.
        /// </summary>
        private static VndBEDocumentoVenda Importa(Cenario c, string xml)
        {
            string serie = "";
            return (VndBEDocumentoVenda)c.Formato.Xml2Doc("406", xml, "V", "ENC", ref serie, "C", "RETALHO", "");
        }

        [Fact]
        public void AlteracaoAplicaAsLinhasAEncomendaAnterior()
        {
            using (Cenario c = new Cenario())
            {
                VndBEDocumentoVenda doc = Importa(c, Cenario.Mensagem("406_ChangeOrder.xml"));

                // Type, series/number and reference are formatted into one string, so a single
                // assert compares all four together.
                Assert.Equal("ENC A/5 PO-4500012345", string.Format("{0} {1}/{2} {3}", doc.Tipodoc, doc.Serie, doc.NumDoc, doc.Referencia));
                Assert.Equal(new DateTime(2026, 12, 5, 8, 0, 0), doc.DataHoraDescarga);
                // The change number, change order and change date user fields are joined with '|';
                // the date on both sides goes through the same default ToString, so the comparison
                // holds whatever the current culture's date format is.
                Assert.Equal("CO-4500012345-1|1|" + new DateTime(2026, 12, 2, 14, 45, 0), string.Join("|", doc.CamposUtil["CDU_NumeroAlteracaoJM"].Valor, doc.CamposUtil["CDU_OrdemAlteracaoJM"].Valor, doc.CamposUtil["CDU_DataAlteracaoJM"].Valor));
                // Three lines remain, read below as items 1 to 3 of GetEdita.
                Assert.Equal(3, doc.Linhas.NumItens);
                // The first line's packaging unit user field is appended after its line text.
                Assert.Equal("10 DET-3L 24 UN CT", Linha(doc.Linhas.GetEdita(1)) + " " + doc.Linhas.GetEdita(1).CamposUtil["CDU_UMQuantEmbalagens"].Valor);
                Assert.Equal("20 BAT-GRANEL 300 KG", Linha(doc.Linhas.GetEdita(2)));
                Assert.Equal("30 AGUA-1L 48 UN", Linha(doc.Linhas.GetEdita(3)));
            }
        }

        /// <summary>
        /// Joins original buyer line number, item, quantity and unit with spaces, giving strings
        /// such as "20 BAT-GRANEL 300 KG".
        /// </summary>
        private static string Linha(VndBELinhaDocumentoVenda l)
        {
            return string.Join(" ", l.B2BNumLinhaOrig, l.Artigo, l.Quantidade, l.Unidade);
        }

        [Fact]
        public void LinhaRetiradaSaiENovaComNumeroOcupadoRecebeOSeguinte()
        {
            using (Cenario c = new Cenario())
            {
                string xml = Cenario.Mensagem("406_ChangeOrder.xml").Replace("<ItemDetailChangeCoded>NoAction</ItemDetailChangeCoded>", "<ItemDetailChangeCoded>ItemDeleted</ItemDetailChangeCoded>")
                    .Replace("<BuyerLineItemNum>30</BuyerLineItemNum>", "<BuyerLineItemNum>20</BuyerLineItemNum>");
                VndBEDocumentoVenda doc = Importa(c, xml);

                Assert.Equal(2, doc.Linhas.NumItens);
                Assert.Equal("20 BAT-GRANEL 300 KG", Linha(doc.Linhas.GetEdita(1)));
                Assert.Equal("21 AGUA-1L 48 UN", Linha(doc.Linhas.GetEdita(2)));
            }
        }

        [Fact]
        public void AlteracaoSemEncomendaOuDeEncomendaTransformadaFalha()
        {
            using (Cenario c = new Cenario())
            {
                string xml = Cenario.Mensagem("406_ChangeOrder.xml");
                // The two variants differ only in the order reference; each must raise
                // ExpectedException whose message is a code followed by the reference that was
                // sent, and the two cases give different codes.
                ExpectedException transformada = Assert.Throws<ExpectedException>(() => Importa(c, xml.Replace(">PO-4500012345</RefNum></Reference></OrderReference>", ">PO-4500077777</RefNum></Reference></OrderReference>")));
                ExpectedException inexistente = Assert.Throws<ExpectedException>(() => Importa(c, xml.Replace(">PO-4500012345</RefNum></Reference></OrderReference>", ">PO-NAOEXISTE</RefNum></Reference></OrderReference>")));

                Assert.Equal("GCP 13965: PO-4500077777", transformada.Message);
                Assert.Equal("GCP 13964: PO-NAOEXISTE", inexistente.Message);
            }
        }
    }
}
