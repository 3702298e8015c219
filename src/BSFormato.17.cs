using System.Xml;
using Primavera.Platform.Exceptions;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {
        private void ConstroiDocumentoORDER(XmlDocument objXmlDoc)
        {
            throw new ExpectedException(3000, "_ConstroiDocumentoORDER", "ConstroiDocumentoORDER");
        }

        private void ConstroiDocumentoCHANGEORDER(XmlDocument objXmlDoc)
        {
            throw new ExpectedException(3000, "_ConstroiDocumentoCHANGEORDER", "ConstroiDocumentoCHANGEORDER");
        }
    }
}
