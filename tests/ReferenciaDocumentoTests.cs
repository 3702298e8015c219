/*
 * Checks that DaReferenciaDocumento finds RETALHO for an order, with or without a subtype. When
 * both identifiers are replaced by values with no entity, it throws 13861 with the second one.
 */
using Primavera.Platform.Exceptions;
using Xunit;

namespace EVTEVIO.Tests
{
    public class ReferenciaDocumentoTests
    {
        [Fact]
        public void EncomendaDaOClienteDoGLNDoComprador()
        {
            using (Cenario c = new Cenario())
            {
                Assert.Equal("RETALHO", c.Formato.DaReferenciaDocumento("402", Cenario.Mensagem("402_Order.xml")));
                // An order of a standard type has no OrderTypeCodedOther.
                string xml = Cenario.Mensagem("402_Order.xml").Replace("<OrderTypeCoded>Other</OrderTypeCoded><OrderTypeCodedOther>NB</OrderTypeCodedOther>", "<OrderTypeCoded>PurchaseOrder</OrderTypeCoded>");
                // Dropping the OrderTypeCodedOther subtype leaves the lookup result unchanged.
                Assert.Equal("RETALHO", c.Formato.DaReferenciaDocumento("402", xml));
            }
        }

        [Fact]
        public void EncomendaDeGLNsSemEntidadeFalhaComOGLNDeContrato()
        {
            using (Cenario c = new Cenario())
            {
                string xml = Cenario.Mensagem("402_Order.xml").Replace("5600000100004", "5609999999998").Replace("5600000101001", "5609999999991");
                ExpectedException erro = Assert.Throws<ExpectedException>(() => c.Formato.DaReferenciaDocumento("402", xml));
                Assert.Equal("GCP 13861: 5609999999991", erro.Message);
            }
        }
    }
}
