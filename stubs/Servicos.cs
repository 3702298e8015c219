// Stand-in for the ERP host's business services on documents (sales, purchases, settlements,
// treasury, lots, electronic transactions). Each ERP step does the plain thing: a line is appended
// from its arguments and the article's row; totals are the sums of the lines. Not the host's code.
using System;
using System.Data;
using System.Text;
using CctBE100;
using CmpBE100;
using StdBE100;
using TesBE100;
using TTEBE100;
using VndBE100;

namespace ErpBS100
{
    /// <summary>The steps the sales and purchase documents share.</summary>
    internal static class DocumentosErp
    {
        internal static void AdicionaLinha<TLinha>(BaseDados bd, DocumentoErp<TLinha> doc, string artigo, double quantidade, double precUnit, string lote) where TLinha : LinhaDocumentoErp, new()
        {
            DataRow art = bd.Linha("Artigo", new[] { "Artigo" }, new object[] { artigo });
            if (art == null)
            {
                throw new InvalidOperationException(string.Format("O artigo '{0}' não existe.", artigo));
            }
            string iva = Convert.ToString(art["Iva"]);
            DataRow taxa = bd.Linha("Iva", new[] { "Iva" }, new object[] { iva });
            doc.Linhas.Lista.Add(new TLinha
            {
                Artigo = artigo,
                TipoLinha = "10",
                Descricao = Convert.ToString(art["Descricao"]),
                Quantidade = quantidade,
                Unidade = Convert.ToString(art["UnidadeBase"]),
                PrecUnit = precUnit < 0 ? 0 : precUnit,
                CodIva = iva,
                TaxaIva = taxa == null ? 0 : Convert.ToDouble(taxa["Taxa"]),
                Lote = lote
            });
        }

        /// <summary>Merchandise, VAT and eco-tax of the article lines, each rounded, then the total.</summary>
        internal static void CalculaValoresTotais<TLinha>(BaseDados bd, DocumentoErp<TLinha> doc) where TLinha : LinhaDocumentoErp
        {
            double merc = 0, iva = 0, eco = 0;
            foreach (TLinha linha in doc.Linhas.Lista)
            {
                DataRow art = linha.Artigo == null ? null : bd.Linha("Artigo", new[] { "Artigo" }, new object[] { linha.Artigo });
                if (art == null)
                {
                    continue;
                }
                double valor = linha.Quantidade * linha.PrecUnit * (1 - linha.Desconto1 / 100) * (1 - linha.Desconto2 / 100) * (1 - linha.Desconto3 / 100);
                merc += valor;
                iva += valor * linha.TaxaIva / 100;
                if (Convert.ToBoolean(art["SujeitoEcotaxa"] is DBNull ? false : art["SujeitoEcotaxa"]))
                {
                    eco += linha.Quantidade * Convert.ToDouble(art["EcoValor"] is DBNull ? 0d : art["EcoValor"]);
                }
            }
            doc.TotalIva = Math.Round(iva, doc.Arredondamento, MidpointRounding.AwayFromZero);
            doc.TotalEcotaxa = Math.Round(eco, doc.Arredondamento, MidpointRounding.AwayFromZero);
            doc.TotalDocumento = Math.Round(merc, doc.Arredondamento, MidpointRounding.AwayFromZero) + doc.TotalIva + doc.TotalEcotaxa;
        }

        /// <summary>The entity's currency (else the company's) and VAT regime; amounts to 2 decimals.</summary>
        internal static void PreencheDadosRelacionados<TLinha>(BaseDados bd, DocumentoErp<TLinha> doc) where TLinha : LinhaDocumentoErp
        {
            string tabela = doc.TipoEntidade == "C" ? "Clientes WHERE Cliente" : doc.TipoEntidade == "F" ? "Fornecedores WHERE Fornecedor" : "OutrosTerceiros WHERE Terceiro";
            DataTable t = bd.Le("SELECT Moeda, RegimeIva, EspacoFiscal FROM " + tabela + " = @p0", doc.Entidade);
            DataRow entidade = t.Rows.Count == 0 ? null : t.Rows[0];
            doc.Moeda = Convert.ToString(BaseDados.Limpo(entidade?["Moeda"]) ?? ErpContexto.Empresa(bd, "MoedaBase"));
            doc.RegimeIva = Convert.ToString(BaseDados.Limpo(entidade?["RegimeIva"]) ?? "Normal");
            doc.EspacoFiscal = Convert.ToInt32(BaseDados.Limpo(entidade?["EspacoFiscal"]) ?? 0);
            doc.Arredondamento = 2;
        }

        internal static bool Existe(BaseDados bd, string tabela, string filial, string tipoDoc, string serie, int numDoc)
        {
            return bd.Linha(tabela, new[] { "Filial", "TipoDoc", "Serie", "NumDoc" }, new object[] { filial, tipoDoc, serie, numDoc }) != null;
        }
    }

    public class VndBSVendas
    {
        internal VndBSVendas(BaseDados bd)
        {
            Documentos = new VndBSDocumentos(bd);
            FluxosVenda = new TabelaErp1(bd, "FluxosVenda", "Fluxo");
            TabVendas = new TabelaErp1(bd, "DocumentosVenda", "Documento");
        }

        public VndBSDocumentos Documentos { get; }
        public TabelaErp1 FluxosVenda { get; }
        public TabelaErp1 TabVendas { get; }
    }

    public class VndBSDocumentos
    {
        private readonly BaseDados m_bd;

        internal VndBSDocumentos(BaseDados bd)
        {
            m_bd = bd;
        }

        public StdBEDefCamposUtil DaDefCamposUtil() => m_bd.DefCamposUtil("CabecDoc");
        public StdBEDefCamposUtil DaDefCamposUtilLinhas() => m_bd.DefCamposUtil("LinhasDoc");

        public void PreencheDadosRelacionados(VndBEDocumentoVenda doc, ref int tipoDados)
        {
            DocumentosErp.PreencheDadosRelacionados(m_bd, doc);
        }

        /// <summary>
        /// The discount, warehouse and location arguments and the last three numbers are ignored,
        /// and the ref quantity comes back unchanged. Every line this stub adds therefore has no
        /// discount. The host's service applies the discount given to the line.
        /// </summary>
        public void AdicionaLinha(VndBEDocumentoVenda doc, string artigo, ref double quantidade, ref string armazem, ref string localizacao, double precUnit, double desconto, string lote, double a, double b, double c)
        {
            DocumentosErp.AdicionaLinha(m_bd, doc, artigo, quantidade, precUnit, lote);
        }

        /// <summary>Appends a comment line with the given text.</summary>
        public void AdicionaLinhaEspecial(VndBEDocumentoVenda doc, BasBE100.BasBETiposGcp.vdTipoLinhaEspecial tipo, double valor, string descricao)
        {
            doc.Linhas.Lista.Add(new VndBELinhaDocumentoVenda { TipoLinha = "60", Descricao = descricao });
        }

        public void CalculaValoresTotais(VndBEDocumentoVenda doc)
        {
            DocumentosErp.CalculaValoresTotais(m_bd, doc);
        }

        public bool Existe(string filial, string tipoDoc, string serie, int numDoc)
        {
            return DocumentosErp.Existe(m_bd, "CabecDoc", filial, tipoDoc, serie, numDoc);
        }

        public bool ExisteID(string id)
        {
            return m_bd.Linha("CabecDoc", new[] { "Id" }, new object[] { id }) != null;
        }

        public void ActualizaValorAtributoID(string id, string atributo, object valor)
        {
            if (Array.IndexOf(m_bd.Colunas("CabecDoc"), atributo) < 0)
            {
                throw new ArgumentException("CabecDoc não tem o atributo " + atributo);
            }
            m_bd.Executa("UPDATE CabecDoc SET " + atributo + " = @p0 WHERE Id = @p1", valor, id);
        }

        /// <summary>The saved sales document with this ID, its lines in order.</summary>
        public VndBEDocumentoVenda EditaID(string id)
        {
            DataRow cab = m_bd.Linha("CabecDoc", new[] { "Id" }, new object[] { id });
            if (cab == null)
            {
                throw new InvalidOperationException(string.Format("O documento '{0}' não existe.", id));
            }
            VndBEDocumentoVenda doc = new VndBEDocumentoVenda
            {
                ID = Convert.ToString(cab["Id"]),
                Filial = Convert.ToString(cab["Filial"]),
                Tipodoc = Convert.ToString(cab["TipoDoc"]),
                Serie = Convert.ToString(cab["Serie"]),
                NumDoc = Convert.ToInt32(cab["NumDoc"]),
                TipoEntidade = Convert.ToString(cab["TipoEntidade"]),
                Entidade = Convert.ToString(cab["Entidade"]),
                DataDoc = Convert.ToDateTime(cab["Data"]),
                Referencia = Convert.ToString(BaseDados.Limpo(cab["Referencia"])),
                Requisicao = Convert.ToString(BaseDados.Limpo(cab["Requisicao"])),
                Moeda = Convert.ToString(cab["Moeda"]),
                Documento = Convert.ToString(BaseDados.Limpo(cab["Documento"])),
                Arredondamento = Convert.ToInt32(cab["Arredondamento"]),
                RegimeIva = Convert.ToString(cab["RegimeIva"]),
                EspacoFiscal = Convert.ToInt32(cab["EspacoFiscal"])
            };
            if (!(cab["DataHoraCarga"] is DBNull))
            {
                doc.DataHoraCarga = Convert.ToDateTime(cab["DataHoraCarga"]);
            }
            if (!(cab["DataHoraDescarga"] is DBNull))
            {
                doc.DataHoraDescarga = Convert.ToDateTime(cab["DataHoraDescarga"]);
            }
            foreach (StdBECampo campo in BaseDados.CamposUtil(cab))
            {
                doc.CamposUtil[campo.Nome].Valor = campo.Valor;
            }
            foreach (DataRow l in m_bd.Le("SELECT * FROM LinhasDoc WHERE IdCabecDoc = @p0 ORDER BY NumLinha", id).Rows)
            {
                VndBELinhaDocumentoVenda linha = new VndBELinhaDocumentoVenda
                {
                    ID = Convert.ToString(l["Id"]),
                    Artigo = Convert.ToString(BaseDados.Limpo(l["Artigo"])),
                    TipoLinha = Convert.ToString(l["TipoLinha"]),
                    Descricao = Convert.ToString(BaseDados.Limpo(l["Descricao"])),
                    Quantidade = Convert.ToDouble(l["Quantidade"]),
                    Unidade = Convert.ToString(BaseDados.Limpo(l["Unidade"])),
                    PrecUnit = Convert.ToDouble(l["PrecUnit"]),
                    CodIva = Convert.ToString(BaseDados.Limpo(l["CodIva"])),
                    TaxaIva = Convert.ToDouble(l["TaxaIva"]),
                    B2BNumLinhaOrig = Convert.ToInt32(l["B2BNumLinhaOrig"]),
                    Lote = Convert.ToString(BaseDados.Limpo(l["Lote"]))
                };
                foreach (StdBECampo campo in BaseDados.CamposUtil(l))
                {
                    linha.CamposUtil[campo.Nome].Valor = campo.Valor;
                }
                doc.Linhas.Lista.Add(linha);
            }
            DocumentosErp.CalculaValoresTotais(m_bd, doc);
            return doc;
        }
    }
}

namespace ICmpBS100
{
    using ErpBS100;

    public class CmpBSCompras
    {
        internal CmpBSCompras(BaseDados bd)
        {
            Documentos = new CmpBSDocumentos(bd);
            TabCompras = new TabelaErp1(bd, "DocumentosCompra", "Documento");
        }

        public CmpBSDocumentos Documentos { get; }
        public TabelaErp1 TabCompras { get; }
    }

    public class CmpBSDocumentos
    {
        private readonly BaseDados m_bd;

        internal CmpBSDocumentos(BaseDados bd)
        {
            m_bd = bd;
        }

        public StdBEDefCamposUtil DaDefCamposUtil() => m_bd.DefCamposUtil("CabecCompras");
        public StdBEDefCamposUtil DaDefCamposUtilLinhas() => m_bd.DefCamposUtil("LinhasCompras");

        public void PreencheDadosRelacionados(CmpBEDocumentoCompra doc)
        {
            DocumentosErp.PreencheDadosRelacionados(m_bd, doc);
        }

        /// <summary>
        /// As in the sales service, the discount, warehouse and location arguments and the last
        /// three numbers are ignored, and the ref quantity is left as passed. The host's service
        /// applies the discount given to the purchase line.
        /// </summary>
        public void AdicionaLinha(CmpBEDocumentoCompra doc, string artigo, ref double quantidade, ref string armazem, ref string localizacao, double precUnit, double desconto, string lote, double a, double b, double c)
        {
            DocumentosErp.AdicionaLinha(m_bd, doc, artigo, quantidade, precUnit, lote);
        }

        public void CalculaValoresTotais(CmpBEDocumentoCompra doc)
        {
            DocumentosErp.CalculaValoresTotais(m_bd, doc);
        }

        public bool Existe(string filial, string tipoDoc, string serie, int numDoc)
        {
            return DocumentosErp.Existe(m_bd, "CabecCompras", filial, tipoDoc, serie, numDoc);
        }
    }
}

namespace ErpBS100
{
    public class CctBSPagamentosRecebimentos
    {
        internal CctBSPagamentosRecebimentos(BaseDados bd)
        {
            Liquidacoes = new CctBSLiquidacoes(bd);
            Pendentes = new CctBSPendentes(bd);
            TabCCorrentes = new TabelaErp1(bd, "DocumentosCCT", "Documento");
        }

        public CctBSLiquidacoes Liquidacoes { get; }
        public CctBSPendentes Pendentes { get; }
        public TabelaErp1 TabCCorrentes { get; }
    }

    public class CctBSLiquidacoes
    {
        private readonly BaseDados m_bd;

        internal CctBSLiquidacoes(BaseDados bd)
        {
            m_bd = bd;
        }

        public StdBEDefCamposUtil DaDefCamposUtil() => m_bd.DefCamposUtil("CabecLiq");
        public StdBEDefCamposUtil DaDefCamposUtilLinhas() => m_bd.DefCamposUtil("LinhasLiq");

        /// <summary>The company's currency.</summary>
        public void PreencheDadosRelacionados(CctBEDocumentoLiq doc, ref int estado)
        {
            doc.Moeda = Convert.ToString(ErpContexto.Empresa(m_bd, "MoedaBase"));
        }

        /// <summary>Appends the settlement of one open item with the amounts given.</summary>
        public void AdicionaLinha(CctBEDocumentoLiq doc, string filial, string modulo, string tipoDoc, string serie, int numDoc, int numPrestacao, string estado, int numTransferencia, ref double valor, ref double valorDesconto)
        {
            doc.Linhas.Lista.Add(new CctBELinhaDocumentoLiq
            {
                Filial = filial,
                Modulo = modulo,
                TipoDoc = tipoDoc,
                Serie = serie,
                NumDoc = numDoc,
                NumPrestacao = numPrestacao,
                Estado = estado,
                NumTransferencia = numTransferencia,
                ValorRec = valor,
                DescontoRec = valorDesconto
            });
        }
    }

    public class CctBSPendentes
    {
        private readonly BaseDados m_bd;

        internal CctBSPendentes(BaseDados bd)
        {
            m_bd = bd;
        }

        public StdBEDefCamposUtil DaDefCamposUtil() => m_bd.DefCamposUtil("Pendentes");
        public StdBEDefCamposUtil DaDefCamposUtilLinhas() => m_bd.DefCamposUtil("LinhasPendentes");
    }

    public class TesBSTesouraria
    {
        internal TesBSTesouraria(BaseDados bd)
        {
            Documentos = new TesBSDocumentos();
            Params = new TesBSParams(bd);
            TabBancos = new TabelaErp1(bd, "DocumentosBancos", "Movim");
        }

        public TesBSDocumentos Documentos { get; }
        public TesBSParams Params { get; }
        public TabelaErp1 TabBancos { get; }
    }

    public class TesBSDocumentos
    {
        /// <summary>Appends a treasury line with the values given.</summary>
        public void AdicionaLinha(TesBEDocumentoTesouraria doc, string movimento, string conta, string moeda, double valor, string tipoEntidade, string entidade, string rubrica, string descricao, bool b10, bool b11)
        {
            doc.Linhas.Lista.Add(new TesBELinhaDocumentoTesouraria
            {
                Movimento = movimento,
                Conta = conta,
                Moeda = moeda,
                Valor = valor,
                TipoEntidade = tipoEntidade,
                Entidade = entidade,
                Rubrica = rubrica
            });
        }
    }

    public class TesBSParams
    {
        private readonly BaseDados m_bd;

        internal TesBSParams(BaseDados bd)
        {
            m_bd = bd;
        }

        public string ContaRecebimento => Convert.ToString(ErpContexto.Empresa(m_bd, "ContaRecebimento"));
    }

    public class InvBSInventario
    {
        internal InvBSInventario(BaseDados bd)
        {
            ArtigosLotes = new TabelaErp2(bd, "ArtigoLote", "Artigo", "Lote");
        }

        public TabelaErp2 ArtigosLotes { get; }
    }

    public class TTEBSTransaccoesElectronicas
    {
        internal TTEBSTransaccoesElectronicas(BaseDados bd)
        {
            B2BEntidadeUNIntegracao = new TTEBSEntidadeUNIntegracao(bd);
            B2BTransaccoes = new TTEBSTransaccoes(bd);
            ComunicacaoEntidades = new TTEBSComunicacaoEntidades(bd);
            TransB2BFormatos = new TabelaErp1(bd, "TransTTEFormatos", "IdFormato");
        }

        public TTEBSEntidadeUNIntegracao B2BEntidadeUNIntegracao { get; }
        public TTEBSTransaccoes B2BTransaccoes { get; }
        public TTEBSComunicacaoEntidades ComunicacaoEntidades { get; }
        public TabelaErp1 TransB2BFormatos { get; }
    }

    public class TTEBSEntidadeUNIntegracao
    {
        private readonly BaseDados m_bd;

        internal TTEBSEntidadeUNIntegracao(BaseDados bd)
        {
            m_bd = bd;
        }

        /// <summary>Whether the article goes to this entity in an alternative unit.</summary>
        public bool Existe(string tipoEntidade, string entidade, string artigo)
        {
            return m_bd.Linha("TransTTEEntidadesUNIntegracao", new[] { "TipoEntidade", "Entidade", "Artigo" }, new object[] { tipoEntidade, entidade, artigo }) != null;
        }
    }

    public class TTEBSTransaccoes
    {
        private readonly BaseDados m_bd;

        internal TTEBSTransaccoes(BaseDados bd)
        {
            m_bd = bd;
        }

        /// <summary>The transaction with its received message as the attachment.</summary>
        public TTEBEB2BTransacao Edita(string id)
        {
            DataRow linha = m_bd.Linha("TransTTETransaccoes", new[] { "ID" }, new object[] { id });
            if (linha == null)
            {
                throw new InvalidOperationException(string.Format("A transação '{0}' não existe.", id));
            }
            TTEBEB2BTransacao transacao = new TTEBEB2BTransacao
            {
                ID = Convert.ToString(linha["ID"]),
                B2BTipoDoc = Convert.ToString(linha["B2BTipoDoc"]),
                TipoEntidade = Convert.ToString(linha["TipoEntidade"]),
                Entidade = Convert.ToString(linha["Entidade"])
            };
            transacao.Anexos.XMLData = Encoding.Default.GetBytes(Convert.ToString(linha["XMLData"]));
            return transacao;
        }
    }

    public class TTEBSComunicacaoEntidades
    {
        private readonly BaseDados m_bd;

        internal TTEBSComunicacaoEntidades(BaseDados bd)
        {
            m_bd = bd;
        }

        private DataRow Linha(string codComunicacao, string tipoEntidade, string entidade)
        {
            return m_bd.Linha("TransTTEComunicacoesEntidades", new[] { "Comunicacao", "TipoEntidade", "Entidade" }, new object[] { codComunicacao, tipoEntidade, entidade });
        }

        public bool Existe(string codComunicacao, string tipoEntidade, string entidade)
        {
            return Linha(codComunicacao, tipoEntidade, entidade) != null;
        }

        public dynamic DaValorAtributo(ref string codComunicacao, string tipoEntidade, string entidade, string atributo)
        {
            DataRow linha = Linha(codComunicacao, tipoEntidade, entidade);
            return linha == null ? null : BaseDados.Limpo(linha[atributo]);
        }
    }
}
