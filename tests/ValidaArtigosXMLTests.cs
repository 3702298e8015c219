/*
 * ValidaArtigosXML returns false for an order with one code changed to 999999. The ref dictionary
 * then holds that code alone, mapped to Batata granel.
 */
using Primavera.Platform.Collections;
using Xunit;

namespace EVTEVIO.Tests
{
    public class ValidaArtigosXMLTests
    {
        [Fact]
        public void SoOArtigoSemCorrespondenciaFicaNaColeccao()
        {
            using (Cenario c = new Cenario())
            {
                string xml = Cenario.Mensagem("402_Order.xml").Replace("<PartID>100871</PartID>", "<PartID>999999</PartID>");
                PrimaveraOrderedDictionary artigos = new PrimaveraOrderedDictionary();

                Assert.False(c.Formato.ValidaArtigosXML("402", xml, "C", "RETALHO", ref artigos));
                Assert.Single(artigos);
                Assert.Equal("Batata granel", artigos["999999"]);
            }
        }
    }
}
