// Stand-in for the ERP host's base services (IBasBS100: articles, entities, units, VAT, series; and
// IBasDS100: the data-service view of customer articles) and the internal-documents table (IIntBS100).
// Table-backed, read with parameters. Not the host's code.
using System;
using System.Data;
using BasBE100;
using ErpBS100;
using StdBE100;
using UpgradeHelpers.DB.ADO;

namespace IBasBS100
{
    public class BasBSBase
    {
        internal BasBSBase(BaseDados bd)
        {
            Artigos = new BasBSArtigos(bd);
            ArtigosClientes = new TabelaErp2(bd, "ArtigosClientes", "Artigo", "Cliente");
            ArtigosIdiomas = new TabelaErp2(bd, "ArtigoIdioma", "Artigo", "Idioma");
            ArtigosUnidades = new BasBSArtigosUnidades(bd);
            Clientes = new BasBSEntidades(bd, "Clientes", "Cliente");
            Fornecedores = new BasBSEntidades(bd, "Fornecedores", "Fornecedor");
            OutrosTerceiros = new BasBSOutrosTerceiros(bd);
            CommunicationsManager = new BasBSComunicacoes(bd);
            Filiais = new BasBSFiliais(bd);
            FuncoesGlobais = new BasBSFuncoesGlobais();
            Iva = new BasBSIva(bd);
            Params = new BasBSParams(bd);
            Residuos = new TabelaErp1(bd, "Residuos", "Residuo");
            Series = new BasBSSeries(bd);
            Unidades = new TabelaErp1(bd, "Unidades", "Unidade");
            UnidadesConversao = new BasBSUnidadesConversao(bd);
        }

        public BasBSArtigos Artigos { get; }
        public TabelaErp2 ArtigosClientes { get; }
        public TabelaErp2 ArtigosIdiomas { get; }
        public BasBSArtigosUnidades ArtigosUnidades { get; }
        public BasBSEntidades Clientes { get; }
        public BasBSEntidades Fornecedores { get; }
        public BasBSOutrosTerceiros OutrosTerceiros { get; }
        public BasBSComunicacoes CommunicationsManager { get; }
        public BasBSFiliais Filiais { get; }
        public BasBSFuncoesGlobais FuncoesGlobais { get; }
        public BasBSIva Iva { get; }
        public BasBSParams Params { get; }
        public TabelaErp1 Residuos { get; }
        public BasBSSeries Series { get; }
        public TabelaErp1 Unidades { get; }
        public BasBSUnidadesConversao UnidadesConversao { get; }
    }

    public class BasBSArtigos : TabelaErp1
    {
        internal BasBSArtigos(BaseDados bd) : base(bd, "Artigo", "Artigo")
        {
        }

        /// <summary>The article with this barcode, or "" when none has it.</summary>
        public string DaArtigoComCodBarras(ref string codBarras)
        {
            DataTable t = Bd.Le("SELECT Artigo FROM Artigo WHERE CodBarras = @p0", codBarras);
            return t.Rows.Count == 0 ? "" : Convert.ToString(t.Rows[0][0]);
        }

        /// <summary>
        /// How many unidadeOrigem make one unidadeDestino of the article: from the article's own
        /// conversions, else the general ones; 0 when none is defined.
        /// </summary>
        public double DaFactorConversao(string artigo, string unidadeOrigem, string unidadeDestino)
        {
            if (unidadeOrigem == unidadeDestino)
            {
                return 1;
            }
            foreach (string tabela in new[] { "ArtigoUnidades WHERE Artigo = @p2 AND", "UnidadesConversao WHERE" })
            {
                DataTable t = Bd.Le("SELECT UnidadeOrigem, FactorConversao FROM " + tabela + " ((UnidadeOrigem = @p0 AND UnidadeDestino = @p1) OR (UnidadeOrigem = @p1 AND UnidadeDestino = @p0))", unidadeDestino, unidadeOrigem, artigo);
                if (t.Rows.Count > 0)
                {
                    double factor = Convert.ToDouble(t.Rows[0]["FactorConversao"]);
                    return Convert.ToString(t.Rows[0]["UnidadeOrigem"]) == unidadeDestino ? factor : 1 / factor;
                }
            }
            return 0;
        }
    }

    public class BasBSArtigosUnidades
    {
        private readonly BaseDados m_bd;

        internal BasBSArtigosUnidades(BaseDados bd)
        {
            m_bd = bd;
        }

        public bool Existe(string artigo, string unidade, string unidadeDestino)
        {
            return m_bd.Linha("ArtigoUnidades", new[] { "Artigo", "UnidadeOrigem", "UnidadeDestino" }, new object[] { artigo, unidade, unidadeDestino }) != null;
        }
    }

    public class BasBSUnidadesConversao
    {
        private readonly BaseDados m_bd;

        internal BasBSUnidadesConversao(BaseDados bd)
        {
            m_bd = bd;
        }

        public bool Existe(string unidade, string unidadeDestino)
        {
            return m_bd.Linha("UnidadesConversao", new[] { "UnidadeOrigem", "UnidadeDestino" }, new object[] { unidade, unidadeDestino }) != null;
        }
    }

    /// <summary>Customers or suppliers.</summary>
    public class BasBSEntidades : TabelaErp1
    {
        internal BasBSEntidades(BaseDados bd, string tabela, string chave) : base(bd, tabela, chave)
        {
        }

        public BasBEEntidade Edita(string entidade)
        {
            return new BasBEEntidade { CamposUtil = BaseDados.CamposUtil(LinhaObrigatoria(entidade)) };
        }
    }

    public class BasBSOutrosTerceiros : TabelaErp2
    {
        internal BasBSOutrosTerceiros(BaseDados bd) : base(bd, "OutrosTerceiros", "Terceiro", "TipoEntidade")
        {
        }

        public BasBEEntidade Edita(string terceiro)
        {
            DataRow linha = Bd.Linha(Nome, new[] { "Terceiro" }, new object[] { terceiro });
            if (linha == null)
            {
                throw new InvalidOperationException(string.Format("{0}: '{1}' não existe.", Nome, terceiro));
            }
            return new BasBEEntidade { CamposUtil = BaseDados.CamposUtil(linha) };
        }
    }

    public class BasBSComunicacoes
    {
        internal BasBSComunicacoes(BaseDados bd)
        {
            Params = new BasBSComunicacoesParams(bd);
        }

        public BasBSComunicacoesParams Params { get; }
    }

    public class BasBSComunicacoesParams
    {
        private readonly BaseDados m_bd;

        internal BasBSComunicacoesParams(BaseDados bd)
        {
            m_bd = bd;
        }

        public string EnderecoMail => Convert.ToString(ErpContexto.Empresa(m_bd, "EnderecoMail"));
    }

    public class BasBSFiliais
    {
        private readonly BaseDados m_bd;

        internal BasBSFiliais(BaseDados bd)
        {
            m_bd = bd;
        }

        public string CodigoFilial => Convert.ToString(ErpContexto.Empresa(m_bd, "Filial"));
        public bool LicencaDeFilial => Convert.ToBoolean(ErpContexto.Empresa(m_bd, "LicencaDeFilial") ?? false);
    }

    public class BasBSFuncoesGlobais
    {
        /// <summary>The exchange rate the context holds; 1 when it holds none.</summary>
        public double PreencheCambioMAlternativa(double cambio)
        {
            return cambio == 0 ? 1 : cambio;
        }

        public double PreencheCambioMBase(double cambio)
        {
            return cambio == 0 ? 1 : cambio;
        }
    }

    public class BasBSIva : TabelaErp1
    {
        internal BasBSIva(BaseDados bd) : base(bd, "Iva", "Iva")
        {
        }

        /// <summary>The VAT code with this rate, or "" when none has it.</summary>
        public string DaIva(double taxa)
        {
            DataTable t = Bd.Le("SELECT Iva FROM Iva WHERE ABS(Taxa - @p0) < 0.0001 ORDER BY Iva", taxa);
            return t.Rows.Count == 0 ? "" : Convert.ToString(t.Rows[0][0]);
        }
    }

    public class BasBSParams
    {
        private readonly BaseDados m_bd;

        internal BasBSParams(BaseDados bd)
        {
            m_bd = bd;
        }

        public string CodigoIvaExterno => Convert.ToString(ErpContexto.Empresa(m_bd, "CodigoIvaExterno"));
        public string CodigoIvaIntracom => Convert.ToString(ErpContexto.Empresa(m_bd, "CodigoIvaIntracom"));
        public string CodigoIvaIsento => Convert.ToString(ErpContexto.Empresa(m_bd, "CodigoIvaIsento"));
    }

    public class BasBSSeries : TabelaErp
    {
        internal BasBSSeries(BaseDados bd) : base(bd, "Series", "Modulo", "TipoDoc", "Serie")
        {
        }

        /// <summary>The default series of the document type, or "" when it has none.</summary>
        public string DaSerieDefeito(string modulo, string tipoDoc, object data)
        {
            DataTable t = Bd.Le("SELECT Serie FROM Series WHERE Modulo = @p0 AND TipoDoc = @p1 AND SerieDefeito = 1", modulo, tipoDoc);
            return t.Rows.Count == 0 ? "" : Convert.ToString(t.Rows[0][0]);
        }

        public dynamic DaValorAtributo(string modulo, string tipoDoc, string serie, string atributo)
        {
            return Valor(atributo, modulo, tipoDoc, serie);
        }

        public BasBESerie Edita(string modulo, string tipoDoc, string serie)
        {
            return new BasBESerie { IvaIncluido = Convert.ToBoolean(LinhaObrigatoria(modulo, tipoDoc, serie)["IvaIncluido"]) };
        }
    }
}

namespace IBasDS100
{
    public class BasDSBase
    {
        internal BasDSBase(BaseDados bd)
        {
            ArtigosClientes = new BasDSArtigosClientes(bd);
        }

        public BasDSArtigosClientes ArtigosClientes { get; }
    }

    public class BasDSArtigosClientes
    {
        private readonly BaseDados m_bd;

        internal BasDSArtigosClientes(BaseDados bd)
        {
            m_bd = bd;
        }

        /// <summary>The given columns of the customer articles that meet the given filter.</summary>
        public ADORecordSetHelper EditaPersonalizado(string campos, string filtro)
        {
            return new ADORecordSetHelper(m_bd.Le("SELECT " + campos + " FROM ArtigosClientes WHERE " + filtro));
        }
    }
}

namespace IIntBS100
{
    public class IntBSInternos
    {
        internal IntBSInternos(BaseDados bd)
        {
            TabInternos = new TabelaErp1(bd, "DocumentosInternos", "Documento");
        }

        public TabelaErp1 TabInternos { get; }
    }
}
