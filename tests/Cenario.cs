/*
 * Joins, for each test, the company database connection, the ERP engine built on it and the format
 * plug-in built on the engine, in that order, since each step takes the previous one's result.
 * Dispose closes the connection. Sample messages are read from a mensagens folder beside the test
 * binaries, and Sql runs statements with positional parameters for tests that change data before
 * importing or exporting.
 */
using System;
using System.IO;
using ErpBS100;
using EVTEVIO;
using Mono.Data.Sqlite;

namespace EVTEVIO.Tests
{
    /// <summary>
    /// The example's company database, engine and plug-in, joined as the host program joins them.
    /// </summary>
    public sealed class Cenario : IDisposable
    {
        /// <summary>
        /// The test run's base directory, from which dados.sql and the mensagens folder are read.
        /// </summary>
        private static readonly string Pasta = AppDomain.CurrentDomain.BaseDirectory;

        public Cenario()
        {
            Conexao = Anfitriao.AbreBaseDados(Path.Combine(Pasta, "dados.sql"));
            Motor = Anfitriao.CriaMotor(Conexao);
            Formato = Anfitriao.CriaFormato(Motor);
        }

        public SqliteConnection Conexao { get; }
        public ErpBusinessService Motor { get; }
        public BSFormato Formato { get; }

        public static string Mensagem(string ficheiro)
        {
            return Anfitriao.LeXml(Path.Combine(Pasta, "mensagens", ficheiro));
        }

        public string Executa(string membro, params string[] args)
        {
            return Anfitriao.Executa(Conexao, membro, args);
        }

        public static string Ficheiro(string ficheiro)
        {
            return Path.Combine(Pasta, "mensagens", ficheiro);
        }

        /// <summary>Runs SQL on the company database, its values bound as @p0, @p1, ...</summary>
        public void Sql(string sql, params object[] valores)
        {
            using (SqliteCommand cmd = Conexao.CreateCommand())
            {
                cmd.CommandText = sql;
                // Each value is bound as @p plus its index, so Sql("... = @p0", x) binds x to @p0;
                // with no values the statement runs without parameters.
                for (int i = 0; i < valores.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only the connection is disposed here; Motor and Formato are not.
        /// </summary>
        public void Dispose()
        {
            Conexao.Dispose();
        }
    }
}
