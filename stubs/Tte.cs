// Stand-in for the ERP host's electronic-transactions entities (TTEBE100), its base types (BasBE100)
// and the plug-in interface it loads formats through (ITTEBS100). Not the host's code.
using System;
using Primavera.Platform.Collections;

namespace TTEBE100
{
    public class TTEBEB2BNotificacao
    {
        public enum TTEB2BTypeNotificacao
        {
            B2BERRO = 1
        }

        public string IDB2BTransaccao { get; set; }
        public DateTime DataNotificacao { get; set; }
        public string StatusNotificacao { get; set; }
        public TTEB2BTypeNotificacao TipoNotificacao { get; set; }
        public string CodErro { get; set; }
        public string Notas { get; set; }

        /// <summary>The text of a notification type for the partner: its name without "B2B".</summary>
        public string DaTextoTypeNotificacao(TTEB2BTypeNotificacao tipo)
        {
            return tipo.ToString().Replace("B2B", "");
        }
    }

    public class TTEBEB2BAnexos
    {
        /// <summary>The message as received.</summary>
        public byte[] XMLData { get; set; }
    }

    public class TTEBEB2BTransacao
    {
        public string ID { get; set; }
        public string B2BTipoDoc { get; set; }
        public string TipoEntidade { get; set; }
        public string Entidade { get; set; }
        public TTEBEB2BAnexos Anexos { get; } = new TTEBEB2BAnexos();
    }
}

namespace BasBE100
{
    public class BasBETiposGcp
    {
        public enum compTipoLinhaEspecial
        {
            compTLENone = 0,
            compTLEAdiantaCliFor = 1,
            compTLEComentario = 2,
            compTLEDescontoComercial = 3,
            compTLEDiversos = 4,
            compTLEPortes1 = 5,
            compTLEPortes2 = 6,
            compTLEPortesOutbound = 7
        }

        public enum vdTipoLinhaEspecial
        {
            vdTLEComentarioAntesApos = 0
        }
    }

    public class BasBEResumoIvas
    {
    }

    /// <summary>A customer, supplier or other third party as Edita gives it: its user fields.</summary>
    public class BasBEEntidade
    {
        public StdBE100.StdBECampos CamposUtil { get; internal set; }
    }

    public class BasBESerie
    {
        public bool IvaIncluido { get; internal set; }
    }
}

namespace ITTEBS100
{
    /// <summary>What the host calls on a B2B format plug-in.</summary>
    public interface ITTEBSTransB2BXml
    {
        object ErpBSO { set; }
        object DaDocumentoTesouraria(string strB2BTipoDoc, string strXmlDoc, string strModulo, string strTipoDoc, string strSerieDoc, string strTipoEntidade, string strEntidade);
        string DaSubTipoDocumento(string strB2BTipoDoc, ref string strXmlDoc);
        string DaReferenciaDocumento(string strB2BTipoDoc, string strXmlDoc);
        string Doc2Xml(string strModulo, object objDoc, string strB2BTipoDoc);
        string GeraXmlNotificacao(TTEBE100.TTEBEB2BNotificacao objNotificacao, byte RecepcaoIntegracao);
        void InicializaMotorFormato(string strIdFormato);
        BasBE100.BasBEResumoIvas ObtemResumosIVA(string strB2BTipoDoc, string strXml);
        void PreencheTimeStamp(string strB2BTipoDoc, ref string strXmlDoc, string strTimeStamp);
        bool ValidaArtigosFornecedor(string strB2BTipoDoc, string strXmlDoc, string strTipoEntidade, string strEntidade, ref PrimaveraOrderedDictionary colArtigosXML);
        bool ValidaArtigosXML(string strB2BTipoDoc, string strXmlDoc, string strTipoEntidade, string strEntidade, ref PrimaveraOrderedDictionary colArtigosXML);
        bool ValidaDadosAdicionais(string strB2BTipoDoc, object objDoc, string strXmlDoc, ref string strAvisos, ref string strErros);
        object Xml2Doc(string strB2BTipoDoc, string strXmlDoc, string strModulo, string strTipoDoc, ref string strSerieDoc, string strTipoEntidade, string strEntidade, string strFluxo);
        object Xml2DocEx(string strB2BTipoDoc, string strXmlDoc, string strModulo, string strTipoDoc, ref string strSerieDoc, string strTipoEntidade, string strEntidade, string strFluxo, StdBE100.StdBECampos objCampos = null);
    }
}
