// Stand-in for the ERP host's document entities (VndBE100 sales, CmpBE100 purchases, CctBE100
// settlements, TesBE100 treasury): plain classes with the properties the plug-in sets and reads,
// 1-based line collections and user fields by name. Not the host's code.
using System;
using System.Collections.Generic;
using StdBE100;

namespace StdBE100
{
    /// <summary>Lines of a document, numbered from 1 to NumItens.</summary>
    public class LinhasErp<T>
    {
        internal readonly List<T> Lista = new List<T>();

        public int NumItens
        {
            get { return Lista.Count; }
        }

        public T GetEdita(int index)
        {
            return Lista[index - 1];
        }

        public void Remove(int index)
        {
            Lista.RemoveAt(index - 1);
        }
    }

    public class CargaDescargaErp
    {
        public DateTime DataHoraCarga { get; set; }
        public DateTime DataHoraDescarga { get; set; }
    }

    /// <summary>What a sales and a purchase line have in common.</summary>
    public class LinhaDocumentoErp
    {
        public string ID { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string Artigo { get; set; }
        public string TipoLinha { get; set; }
        public string Descricao { get; set; }
        public double Quantidade { get; set; }
        public string Unidade { get; set; }
        public double PrecUnit { get; set; }
        public double Desconto1 { get; set; }
        public double Desconto2 { get; set; }
        public double Desconto3 { get; set; }
        public string CodIva { get; set; }
        public double TaxaIva { get; set; }
        public int B2BNumLinhaOrig { get; set; }
        public string Lote { get; set; }
        public double FactorConv { get; set; }
        public string TipoOperacao { get; set; }
        public StdBECampos CamposUtil { get; } = new StdBECampos();
    }

    /// <summary>What a sales and a purchase document have in common. Unset dates are OLE date 0.</summary>
    public class DocumentoErp<TLinha> where TLinha : LinhaDocumentoErp
    {
        public string ID { get; set; }
        public string Filial { get; set; }
        public string Tipodoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public string TipoEntidade { get; set; }
        public string Entidade { get; set; }
        public DateTime DataDoc { get; set; } = DateTime.Today;
        public DateTime DataHoraCarga { get; set; } = DateTime.FromOADate(0);
        public DateTime DataHoraDescarga { get; set; } = DateTime.FromOADate(0);
        public CargaDescargaErp CargaDescarga { get; } = new CargaDescargaErp();
        public string Moeda { get; set; }
        public double DescFinanceiro { get; set; }
        public string Assinatura { get; set; }
        public string VersaoAssinatura { get; set; }
        public string Certificado { get; set; }
        public int Arredondamento { get; set; } = 2;
        public string RegimeIva { get; set; }
        public int EspacoFiscal { get; set; }
        public string TipoOperacao { get; set; }
        public double TotalIva { get; set; }
        public double TotalEcotaxa { get; set; }
        public double TotalDocumento { get; set; }
        public StdBECampos CamposUtil { get; } = new StdBECampos();
        public LinhasErp<TLinha> Linhas { get; } = new LinhasErp<TLinha>();
    }
}

namespace VndBE100
{
    public class VndBELinhaDocumentoVenda : LinhaDocumentoErp
    {
    }

    public class VndBEDocumentoVenda : DocumentoErp<VndBELinhaDocumentoVenda>
    {
        public string Fluxo { get; set; }
        public string Referencia { get; set; }
        public string Requisicao { get; set; }
        public double DescEntidade { get; set; }
        public string AbvtApl { get; set; }
        public string Documento { get; set; }
    }

    /// <summary>The sales documents list; the plug-in only tests for this type.</summary>
    public class VndBEDocumentosVenda
    {
    }
}

namespace CmpBE100
{
    public class CmpBELinhaDocumentoCompra : LinhaDocumentoErp
    {
    }

    public class CmpBEDocumentoCompra : DocumentoErp<CmpBELinhaDocumentoCompra>
    {
        public string RefDocOrig { get; set; }
        public string NumDocExterno { get; set; }
        public double DescFornecedor { get; set; }
    }
}

namespace CctBE100
{
    public class CctBELinhaDocumentoLiq
    {
        public string Filial { get; set; }
        public string Modulo { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public int NumPrestacao { get; set; }
        public string Estado { get; set; }
        public int NumTransferencia { get; set; }
        public double ValorRec { get; set; }
        public double DescontoRec { get; set; }
    }

    public class CctBEDocumentoLiq
    {
        public string ID { get; set; }
        public string Filial { get; set; }
        public string TipoEntidade { get; set; }
        public string Entidade { get; set; }
        public string Tipodoc { get; set; }
        public string Serie { get; set; }
        public DateTime DataDoc { get; set; } = DateTime.Today;
        public string Moeda { get; set; }
        public LinhasErp<CctBELinhaDocumentoLiq> Linhas { get; } = new LinhasErp<CctBELinhaDocumentoLiq>();
    }
}

namespace TesBE100
{
    public class TesBELinhaDocumentoTesouraria
    {
        public string Movimento { get; set; }
        public string Conta { get; set; }
        public string Moeda { get; set; }
        public double Valor { get; set; }
        public string TipoEntidade { get; set; }
        public string Entidade { get; set; }
        public string Rubrica { get; set; }
        public DateTime DataMovimento { get; set; }
        public string Numero { get; set; }
    }

    public class TesBEDocumentoTesouraria
    {
        public string Moeda { get; set; }
        public string Filial { get; set; }
        public string Tipodoc { get; set; }
        public string TipoEntidade { get; set; }
        public string Entidade { get; set; }
        public string Serie { get; set; }
        public DateTime Data { get; set; }
        public string ModuloOrigem { get; set; }
        public double CambioMAlt { get; set; }
        public double CambioMBase { get; set; }
        public LinhasErp<TesBELinhaDocumentoTesouraria> Linhas { get; } = new LinhasErp<TesBELinhaDocumentoTesouraria>();
    }
}
