// The start: does the ERP host's part and no more. It builds a company database in memory from the
// stand-in schema, the plug-in's schema and the data script it is given, creates the engine and the
// plug-in, calls the member named on the command line and prints what comes back.
//
//   Exemplo <dados.sql> <membro> <argumentos...>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using ErpBS100;
using EVTEVIO;
using Mono.Data.Sqlite;
using Primavera.Platform.Collections;
using TTEBE100;

/// <summary>
/// Every member is static and the only shared state is Pasta. Results come back as strings, so the
/// connection can be disposed before anything is written.
/// </summary>
public static class Anfitriao
{
    /// <summary>
    /// Holds the base directory of the running program, not the working directory. Erp.sql,
    /// EVTEVIO.sql and the Config folder are looked up here, while the data script path is used as
    /// given.
    /// </summary>
    private static readonly string Pasta = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Standard output is written only after Executa has built the whole text, so a failure prints
    /// nothing there. Any exception, including an unknown member or a missing argument, is reduced
    /// to its message on standard error and exit code 1.
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            Console.Write(Executa(args));
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    /// <summary>The company database: stand-in schema, plug-in schema, then the user's data.</summary>
    public static SqliteConnection AbreBaseDados(string scriptDados)
    {
        // An in-memory SQLite database exists only while this connection is open, so the caller
        // owns it, and disposing it discards every table and row.
        SqliteConnection conexao = new SqliteConnection("Data Source=:memory:");
        conexao.Open();
        foreach (string script in new[] { Path.Combine(Pasta, "Erp.sql"), Path.Combine(Pasta, "EVTEVIO.sql"), scriptDados })
        {
            using (SqliteCommand cmd = conexao.CreateCommand())
            {
                cmd.CommandText = File.ReadAllText(script);
                cmd.ExecuteNonQuery();
            }
        }
        return conexao;
    }

    public static ErpBusinessService CriaMotor(SqliteConnection conexao)
    {
        return new ErpBusinessService(conexao, Path.Combine(Pasta, "Config"));
    }

    public static BSFormato CriaFormato(ErpBusinessService motor)
    {
        // The plug-in reaches the engine only through ErpBSO, which is set here before any member
        // is called.
        return new BSFormato { ErpBSO = motor };
    }

    /// <summary>Runs one member on a database built from args[0] and returns what it printed.</summary>
    public static string Executa(string[] args)
    {
        // Only the data script and the member name are checked here. A member given too few
        // arguments of its own fails later on an index into a, and Main reports that like any
        // other error.
        if (args.Length < 2)
        {
            throw new ArgumentException("Uso: Exemplo <dados.sql> <membro> <argumentos...>");
        }
        using (SqliteConnection conexao = AbreBaseDados(args[0]))
        {
            return Executa(conexao, args[1], args.Skip(2).ToArray());
        }
    }

    /// <summary>
    /// A fresh engine and plug-in are built for each call over the given connection. a holds the
    /// arguments after the member name, so for "Exemplo d.sql Xml2Doc T m.xml p q S r s", a[0] is
    /// "T", a[1] is the message file and a[4] is "S".
    /// </summary>
    public static string Executa(SqliteConnection conexao, string membro, string[] a)
    {
        ErpBusinessService motor = CriaMotor(conexao);
        BSFormato formato = CriaFormato(motor);
        string serie;
        switch (membro)
        {
            case "DaReferenciaDocumento":
                return formato.DaReferenciaDocumento(a[0], LeXml(a[1])) + Environment.NewLine;
            case "DaSubTipoDocumento":
                string xml = LeXml(a[1]);
                // The message text goes in by ref and is printed after the call, so any change the
                // plug-in makes to it shows in the output.
                string subTipo = formato.DaSubTipoDocumento(a[0], ref xml);
                return "SubTipo: " + subTipo + Environment.NewLine + xml + Environment.NewLine;
            case "Xml2Doc":
                serie = a[4];
                // The eighth argument is optional; with exactly seven arguments, an empty string
                // is passed.
                return Imprime(formato.Xml2Doc(a[0], LeXml(a[1]), a[2], a[3], ref serie, a[5], a[6], a.Length > 7 ? a[7] : ""));
            case "Doc2Xml":
                // a[1], a[2] and a[3] name a saved document as TipoDoc, Serie and NumDoc. It is
                // loaded by ID and passed with "V" and a[0].
                return formato.Doc2Xml("V", motor.Vendas.Documentos.EditaID(IdDocumento(conexao, a[1], a[2], a[3])), a[0]) + Environment.NewLine;
            case "DaDocumentoTesouraria":
                return Imprime(formato.DaDocumentoTesouraria(a[0], LeXml(a[1]), a[2], a[3], a[4], a[5], a[6]));
            case "GeraXmlNotificacao":
                // a[1] must parse as a byte, so a value outside 0 to 255, or text that is not a
                // number, throws before the plug-in is called.
                return formato.GeraXmlNotificacao(Notificacao(conexao, a[0]), byte.Parse(a[1])) + Environment.NewLine;
            case "ValidaDadosAdicionais":
                // The document the plug-in made from the message, checked by a plug-in object of its own.
                serie = a[4];
                string mensagem = LeXml(a[1]);
                object doc = formato.Xml2Doc(a[0], mensagem, a[2], a[3], ref serie, a[5], a[6], "");
                string avisos = "", erros = "";
                bool valido = CriaFormato(motor).ValidaDadosAdicionais(a[0], doc, mensagem, ref avisos, ref erros);
                return "Valido: " + valido + Environment.NewLine + "Avisos: " + avisos + Environment.NewLine + "Erros: " + erros + Environment.NewLine;
            case "ValidaArtigosXML":
                PrimaveraOrderedDictionary artigos = new PrimaveraOrderedDictionary();
                bool todos = formato.ValidaArtigosXML(a[0], LeXml(a[1]), a[2], a[3], ref artigos);
                StringBuilder texto = new StringBuilder("Todos associados: " + todos + Environment.NewLine);
                foreach (DictionaryEntry artigo in artigos)
                {
                    texto.AppendLine("Sem artigo: " + artigo.Key + " (" + artigo.Value + ")");
                }
                return texto.ToString();
            case "ContemTipoDoc":
                return formato.ContemTipoDoc(a[0]) + Environment.NewLine;
            default:
                throw new ArgumentException("Membro desconhecido: " + membro);
        }
    }

    /// <summary>A message file's text, read in the encoding that its declaration names.</summary>
    public static string LeXml(string ficheiro)
    {
        XmlDocument xml = new XmlDocument { PreserveWhitespace = true };
        xml.Load(ficheiro);
        return xml.OuterXml;
    }

    /// <summary>The ID of the saved sales document TipoDoc Serie/NumDoc.</summary>
    public static string IdDocumento(SqliteConnection conexao, string tipoDoc, string serie, string numDoc)
    {
        using (SqliteCommand cmd = conexao.CreateCommand())
        {
            cmd.CommandText = "SELECT Id FROM CabecDoc WHERE TipoDoc = @t AND Serie = @s AND NumDoc = @n";
            cmd.Parameters.AddWithValue("@t", tipoDoc);
            cmd.Parameters.AddWithValue("@s", serie);
            // numDoc is parsed before the query runs, so a non-numeric number throws
            // FormatException instead of finding nothing.
            cmd.Parameters.AddWithValue("@n", int.Parse(numDoc));
            object id = cmd.ExecuteScalar();
            // ExecuteScalar gives null when no row matches, which becomes the not-found error.
            if (id == null)
            {
                throw new ArgumentException(string.Format("O documento {0} {1}/{2} não existe.", tipoDoc, serie, numDoc));
            }
            return Convert.ToString(id);
        }
    }

    /// <summary>The notification as the host keeps it.</summary>
    public static TTEBEB2BNotificacao Notificacao(SqliteConnection conexao, string id)
    {
        using (SqliteCommand cmd = conexao.CreateCommand())
        {
            cmd.CommandText = "SELECT * FROM TransTTENotificacoes WHERE ID = @id";
            cmd.Parameters.AddWithValue("@id", id);
            using (SqliteDataReader l = cmd.ExecuteReader())
            {
                if (!l.Read())
                {
                    throw new ArgumentException("A notificação " + id + " não existe.");
                }
                // Convert.ToString turns a NULL column into an empty string, whereas a NULL date
                // or type code throws. The integer type code is cast straight to the notification
                // enum.
                return new TTEBEB2BNotificacao
                {
                    IDB2BTransaccao = Convert.ToString(l["IDB2BTransaccao"]),
                    DataNotificacao = Convert.ToDateTime(l["DataNotificacao"]),
                    StatusNotificacao = Convert.ToString(l["StatusNotificacao"]),
                    TipoNotificacao = (TTEBEB2BNotificacao.TTEB2BTypeNotificacao)Convert.ToInt32(l["TipoNotificacao"]),
                    CodErro = Convert.ToString(l["CodErro"]),
                    Notas = Convert.ToString(l["Notas"])
                };
            }
        }
    }

    /// <summary>A document's header fields, its user fields with a value, then each line.</summary>
    public static string Imprime(object doc)
    {
        StringBuilder texto = new StringBuilder();
        ImprimeObjecto(texto, doc, "");
        dynamic d = doc;
        // Lines are indexed from 1 to NumItens inclusive and resolved at run time through dynamic.
        // A document with two lines prints "Linha 1:" and "Linha 2:", each followed by its fields
        // with a two-space margin.
        for (int i = 1; i <= d.Linhas.NumItens; i++)
        {
            texto.AppendLine("Linha " + i + ":");
            ImprimeObjecto(texto, d.Linhas.GetEdita(i), "  ");
        }
        return texto.ToString();
    }

    private static void ImprimeObjecto(StringBuilder texto, object objecto, string margem)
    {
        List<Type> tipos = new List<Type>();
        // Inserting each type at the front orders the chain from the topmost base class down to
        // the object's own type, so inherited properties print before the type's own.
        for (Type t = objecto.GetType(); t != typeof(object); t = t.BaseType)
        {
            tipos.Insert(0, t);
        }
        foreach (PropertyInfo p in tipos.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).OrderBy(p => p.MetadataToken)))
        {
            object valor = p.GetValue(objecto);
            // Linhas is printed separately by Imprime and CargaDescarga is left out; a date equal
            // to OLE date 0 counts as unset.
            if (p.Name == "Linhas" || p.Name == "CargaDescarga" || valor is DateTime d && d == DateTime.FromOADate(0))
            {
                continue;
            }
            if (p.Name == "CamposUtil")
            {
                // User fields print one per row under their own names, and only those whose value
                // has non-empty text.
                foreach (StdBE100.StdBECampo campo in (IEnumerable)valor)
                {
                    if (campo.Valor != null && Convert.ToString(campo.Valor) != "")
                    {
                        texto.AppendLine(margem + campo.Nome + ": " + Valor(campo.Valor));
                    }
                }
            }
            else if (valor != null && Convert.ToString(valor) != "" && !(valor is double n && n == 0 || valor is int i && i == 0))
            {
                // A value prints only when it is not null, has non-empty text and is not a double
                // or int zero; other numeric types print even at zero.
                texto.AppendLine(margem + p.Name + ": " + Valor(valor));
            }
        }
    }

    private static string Valor(object valor)
    {
        if (valor is DateTime data)
        {
            return data.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
        // Invariant culture keeps a dot as the decimal separator on any machine, so 1.5 never
        // prints as "1,5".
        return Convert.ToString(valor, CultureInfo.InvariantCulture);
    }
}
