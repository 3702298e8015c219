// Stand-in for the ERP host's engine (ErpBS100.ErpBusinessService): the object tree the plug-in
// reaches, backed by a SQLite company database. Not the host's code; written from the plug-in's calls.
// The ERP's own document logic does the plain thing: lines are appended from their arguments and the
// article's row, and totals are the sums of the lines. No pricing engine, no posting.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using StdBE100;
using StdPlatBS100;

namespace ErpBS100
{
    public class ErpBusinessService
    {
        internal readonly BaseDados Bd;

        /// <summary>
        /// The host creates the engine on an open connection to the company database and names the
        /// configuration folder (the one holding TTE/).
        /// </summary>
        public ErpBusinessService(DbConnection conexao, string percursoConfig)
        {
            Bd = new BaseDados(conexao);
            Contexto = new ErpContexto(Bd);
            DSO = new ErpDSO(Bd, percursoConfig);
            Base = new IBasBS100.BasBSBase(Bd);
            Compras = new ICmpBS100.CmpBSCompras(Bd);
            Vendas = new VndBSVendas(Bd);
            Internos = new IIntBS100.IntBSInternos(Bd);
            PagamentosRecebimentos = new CctBSPagamentosRecebimentos(Bd);
            Tesouraria = new TesBSTesouraria(Bd);
            Inventario = new InvBSInventario(Bd);
            TransaccoesElectronicas = new TTEBSTransaccoesElectronicas(Bd);
        }

        public IBasBS100.BasBSBase Base { get; }
        public ICmpBS100.CmpBSCompras Compras { get; }
        public VndBSVendas Vendas { get; }
        public IIntBS100.IntBSInternos Internos { get; }
        public CctBSPagamentosRecebimentos PagamentosRecebimentos { get; }
        public TesBSTesouraria Tesouraria { get; }
        public InvBSInventario Inventario { get; }
        public TTEBSTransaccoesElectronicas TransaccoesElectronicas { get; }
        public ErpContexto Contexto { get; }
        public ErpDSO DSO { get; }

        /// <summary>
        /// Runs the given SQL and returns its rows; null when the database refuses the query.
        /// </summary>
        public StdBELista Consulta(string sql)
        {
            try
            {
                return new StdBELista(Bd.Le(BaseDados.AdaptaSql(sql)));
            }
            catch (DbException ex)
            {
                System.Diagnostics.Trace.WriteLine("Consulta: " + ex.Message);
                return null;
            }
        }
    }

    /// <summary>The company context, read from the one row of the Empresa table.</summary>
    public class ErpContexto
    {
        private readonly BaseDados m_bd;

        internal ErpContexto(BaseDados bd)
        {
            m_bd = bd;
        }

        internal static object Empresa(BaseDados bd, string coluna)
        {
            return BaseDados.Limpo(bd.Le("SELECT " + coluna + " FROM Empresa").Rows[0][0]);
        }

        private string Texto(string coluna)
        {
            return Convert.ToString(Empresa(m_bd, coluna));
        }

        public string CodEmp => Texto("CodEmp");
        public string CodigoGLN => Texto("CodigoGLN");
        public string IDNome => Texto("Nome");
        public string IDMorada => Texto("Morada");
        public string IDCodPostal => Texto("CodPostal");
        public string IDCodPostalLocal => Texto("CodPostalLocal");
        public string Instancia => "DEFAULT";
        public double MAltCambioCompra => Convert.ToDouble(Empresa(m_bd, "CambioMAlt") ?? 1d);
        public double MBaseCambioCompra => Convert.ToDouble(Empresa(m_bd, "CambioMBase") ?? 1d);
        public StdBETipos.EnumLocalizacaoSede LocalizacaoSede => (StdBETipos.EnumLocalizacaoSede)Convert.ToInt32(Empresa(m_bd, "LocalizacaoSede") ?? 0);
    }

    public class ErpDSO
    {
        internal ErpDSO(BaseDados bd, string percursoConfig)
        {
            BDAPL = bd.Conexao;
            Base = new IBasDS100.BasDSBase(bd);
            Plat = new StdPlataforma(percursoConfig);
        }

        public DbConnection BDAPL { get; }
        public IBasDS100.BasDSBase Base { get; }
        public StdPlataforma Plat { get; }
    }

    public class StdPlataforma
    {
        internal StdPlataforma(string percursoConfig)
        {
            RegistryPrimavera = new StdPlatRegistry(percursoConfig);
        }

        public StdPlatFuncoesGlobais FuncoesGlobais { get; } = new StdPlatFuncoesGlobais();
        public StdPlatLocalizacao Localizacao { get; } = new StdPlatLocalizacao();
        public StdPlatRegistry RegistryPrimavera { get; }
        public StdPlatSql Sql { get; } = new StdPlatSql();
        public StdPlatTextos Strings { get; } = new StdPlatTextos();
        public StdBSUtils Utils { get; } = new StdBSUtils();
    }

    public class StdPlatFuncoesGlobais
    {
        public string CriaGuid(bool comChavetas)
        {
            return Guid.NewGuid().ToString(comChavetas ? "B" : "D").ToUpperInvariant();
        }
    }

    public class StdPlatLocalizacao
    {
        /// <summary>
        /// The host's resource texts are not here: a resource is named by its application and number.
        /// </summary>
        public string DaResStringApl(int id, string aplicacao)
        {
            return aplicacao + " " + id.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class StdPlatRegistry
    {
        private readonly string m_percurso;

        internal StdPlatRegistry(string percursoConfig)
        {
            m_percurso = percursoConfig.EndsWith(Path.DirectorySeparatorChar.ToString()) ? percursoConfig : percursoConfig + Path.DirectorySeparatorChar;
        }

        public string DaPercursoConfigEx(string instancia)
        {
            return m_percurso;
        }
    }

    public class StdPlatTextos
    {
        /// <summary>
        /// Puts the n-th argument in place of each @n@. A text with no marker at all is a resource
        /// whose text is not here, so its arguments are shown after it.
        /// </summary>
        public string Formata(string texto, params object[] args)
        {
            args = args ?? new object[] { null };
            if (!Regex.IsMatch(texto, @"@\d+@"))
            {
                return args.Length == 0 ? texto : texto + ": " + string.Join(" | ", Array.ConvertAll(args, Texto));
            }
            return Regex.Replace(texto, @"@(\d+)@", m =>
            {
                int n = int.Parse(m.Groups[1].Value);
                return n >= 1 && n <= args.Length ? Texto(args[n - 1]) : m.Value;
            });
        }

        internal static string Texto(object valor)
        {
            return Convert.ToString(valor, CultureInfo.CurrentCulture);
        }
    }

    public class StdPlatSql
    {
        /// <summary>Puts the n-th argument, as a SQL literal's text, in place of each @n@.</summary>
        public string FormatSQL(string sql, params object[] args)
        {
            return Regex.Replace(sql, @"@(\d+)@", m => StdPlatTextos.Texto(args[int.Parse(m.Groups[1].Value) - 1]).Replace("'", "''"));
        }
    }
}
