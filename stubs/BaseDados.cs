// Stand-in for the ERP host's data access: the company database is a SQLite database reached
// through an open connection that the host hands to the engine. Not the host's code.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using StdBE100;

namespace ErpBS100
{
    internal sealed class BaseDados
    {
        internal readonly DbConnection Conexao;

        internal BaseDados(DbConnection conexao)
        {
            Conexao = conexao;
        }

        /// <summary>Runs a query whose values are bound as parameters @p0, @p1, ...</summary>
        internal DataTable Le(string sql, params object[] valores)
        {
            using (DbCommand cmd = Comando(sql, valores))
            using (DbDataReader leitor = cmd.ExecuteReader())
            {
                DataTable tabela = new DataTable();
                for (int i = 0; i < leitor.FieldCount; i++)
                {
                    tabela.Columns.Add(leitor.GetName(i), typeof(object));
                }
                while (leitor.Read())
                {
                    object[] linha = new object[leitor.FieldCount];
                    leitor.GetValues(linha);
                    tabela.Rows.Add(linha);
                }
                return tabela;
            }
        }

        internal int Executa(string sql, params object[] valores)
        {
            using (DbCommand cmd = Comando(sql, valores))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        private DbCommand Comando(string sql, object[] valores)
        {
            DbCommand cmd = Conexao.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < valores.Length; i++)
            {
                DbParameter parametro = cmd.CreateParameter();
                parametro.ParameterName = "@p" + i;
                parametro.Value = valores[i] ?? DBNull.Value;
                cmd.Parameters.Add(parametro);
            }
            return cmd;
        }

        /// <summary>
        /// The plug-in's SQL is SQL Server's; only the constructs it uses that SQLite lacks are
        /// adapted: TOP n, the [dbo]. prefix, LEN and + between CAST(...) texts.
        /// </summary>
        internal static string AdaptaSql(string sql)
        {
            sql = sql.Replace("[dbo].", "");
            Match top = Regex.Match(sql, @"SELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "SELECT ") + " LIMIT " + top.Groups[1].Value;
            }
            sql = Regex.Replace(sql, @"\bLEN\s*\(", "LENGTH(", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\)\s*\+\s*(?=cast\s*\()", ") || ", RegexOptions.IgnoreCase);
        }

        internal string[] Colunas(string tabela)
        {
            return Le("PRAGMA table_info(" + tabela + ")").Rows.Cast<DataRow>().Select(r => Convert.ToString(r["name"])).ToArray();
        }

        /// <summary>The table's user fields: its CDU_ columns, with their defaults.</summary>
        internal StdBEDefCamposUtil DefCamposUtil(string tabela)
        {
            StdBEDefCamposUtil defs = new StdBEDefCamposUtil();
            foreach (DataRow coluna in Le("PRAGMA table_info(" + tabela + ")").Rows)
            {
                string nome = Convert.ToString(coluna["name"]);
                if (nome.StartsWith("CDU_", StringComparison.OrdinalIgnoreCase))
                {
                    object defeito = coluna["dflt_value"];
                    if (defeito is string texto)
                    {
                        defeito = texto.Trim('\'');
                    }
                    defs.Lista.Add(new StdBEDefCampoUtil { Nome = nome, ValorDefeito = defeito });
                }
            }
            return defs;
        }

        /// <summary>The first row of the table whose key columns hold the given values, or null.</summary>
        internal DataRow Linha(string tabela, string[] chaves, object[] valores)
        {
            string filtro = string.Join(" AND ", chaves.Select((c, i) => c + " = @p" + i));
            DataTable t = Le("SELECT * FROM " + tabela + " WHERE " + filtro + " LIMIT 1", valores);
            return t.Rows.Count == 0 ? null : t.Rows[0];
        }

        internal static object Limpo(object valor)
        {
            return valor is DBNull ? null : valor;
        }

        /// <summary>The row's CDU_ columns as user fields.</summary>
        internal static StdBECampos CamposUtil(DataRow linha)
        {
            StdBECampos campos = new StdBECampos();
            foreach (DataColumn coluna in linha.Table.Columns)
            {
                if (coluna.ColumnName.StartsWith("CDU_", StringComparison.OrdinalIgnoreCase))
                {
                    campos[coluna.ColumnName].Valor = Limpo(linha[coluna]);
                }
            }
            return campos;
        }
    }

    /// <summary>
    /// One ERP table read by key: one column of one row, several columns, existence, user fields.
    /// </summary>
    public class TabelaErp
    {
        internal readonly BaseDados Bd;
        internal readonly string Nome;
        internal readonly string[] Chaves;

        internal TabelaErp(BaseDados bd, string nome, params string[] chaves)
        {
            Bd = bd;
            Nome = nome;
            Chaves = chaves;
        }

        internal DataRow Linha(params object[] chave)
        {
            return Bd.Linha(Nome, Chaves, chave);
        }

        internal dynamic Valor(string atributo, params object[] chave)
        {
            DataRow linha = Linha(chave);
            return linha == null ? null : BaseDados.Limpo(linha[atributo]);
        }

        internal StdBECampos Valores(string[] atributos, params object[] chave)
        {
            DataRow linha = Linha(chave);
            if (linha == null)
            {
                return null;
            }
            StdBECampos campos = new StdBECampos();
            foreach (string atributo in atributos)
            {
                campos[atributo].Valor = BaseDados.Limpo(linha[atributo]);
            }
            return campos;
        }

        internal DataRow LinhaObrigatoria(params object[] chave)
        {
            DataRow linha = Linha(chave);
            if (linha == null)
            {
                throw new InvalidOperationException(string.Format("{0}: '{1}' não existe.", Nome, string.Join("/", chave)));
            }
            return linha;
        }

        public StdBEDefCamposUtil DaDefCamposUtil()
        {
            return Bd.DefCamposUtil(Nome);
        }
    }

    /// <summary>A table with a one-column key.</summary>
    public class TabelaErp1 : TabelaErp
    {
        internal TabelaErp1(BaseDados bd, string nome, string chave) : base(bd, nome, chave)
        {
        }

        public dynamic DaValorAtributo(string chave, string atributo)
        {
            return Valor(atributo, chave);
        }

        public StdBECampos DaValorAtributos(string chave, params string[] atributos)
        {
            return Valores(atributos, chave);
        }

        public bool Existe(string chave)
        {
            return Linha(chave) != null;
        }
    }

    /// <summary>A table with a two-column key.</summary>
    public class TabelaErp2 : TabelaErp
    {
        internal TabelaErp2(BaseDados bd, string nome, string chave1, string chave2) : base(bd, nome, chave1, chave2)
        {
        }

        public dynamic DaValorAtributo(string chave1, string chave2, string atributo)
        {
            return Valor(atributo, chave1, chave2);
        }

        public StdBECampos DaValorAtributos(string chave1, string chave2, params string[] atributos)
        {
            return Valores(atributos, chave1, chave2);
        }
    }
}
