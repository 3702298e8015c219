// Small working replacements for the outside libraries the plug-in calls (the upgrade helpers, the
// platform's exceptions, collections and logging, the rounding helper) and for the platform utilities
// (StdPlatBS100). Written from the plug-in's calls, not from those libraries.
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Primavera.Platform.Exceptions
{
    public class ExpectedException : Exception
    {
        public ExpectedException(int codigo, string origem, string descricao) : base(descricao)
        {
            HResult = codigo;
            Source = origem;
        }
    }
}

namespace Primavera.Platform.Collections
{
    public class PrimaveraOrderedDictionary : OrderedDictionary
    {
    }
}

namespace Primavera.Platform.Helpers
{
    public static class StdLoggingHandler
    {
        public static void FileTrace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        public static void FileTraceIgnoredException(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.ToString());
        }
    }
}

namespace PrimaveraSupportNetSupport.PInvoke.SafeNative
{
    public static class u2lpri
    {
        /// <summary>Rounds half away from zero, as VB's arithmetic rounding.</summary>
        public static double Arredonda(double valor, short casasDecimais)
        {
            return Math.Round(valor, casasDecimais, MidpointRounding.AwayFromZero);
        }
    }
}

namespace UpgradeHelpers.Helpers
{
    public static class ReflectionHelper
    {
        /// <summary>The value coerced to T; null and DBNull give T's default, "" for a string.</summary>
        public static T GetPrimitiveValue<T>(object obj)
        {
            if (obj is StdBE100.StdBECampo campo)
            {
                obj = campo.Valor;
            }
            if (obj == null || obj is DBNull)
            {
                return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
            }
            if (obj is T valor)
            {
                return valor;
            }
            Type destino = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (destino == typeof(bool) && obj is string texto)
            {
                return (T)(object)StdPlatBS100.StdBSUtils.TextoParaBool(texto);
            }
            return (T)Convert.ChangeType(obj, destino, CultureInfo.CurrentCulture);
        }

        /// <summary>The value unwrapped to its primitive, typed dynamic as the host's variant.</summary>
        public static dynamic GetPrimitiveValue(object obj)
        {
            if (obj is StdBE100.StdBECampo campo)
            {
                obj = campo.Valor;
            }
            return obj is DBNull ? null : obj;
        }
    }

    public static class ArraysHelper
    {
        public static object DeepCopy(object source)
        {
            return source is Array origem ? origem.Clone() : source;
        }
    }

    public static class StringsHelper
    {
        public static string Format(object expression, string style)
        {
            return expression is IFormattable valor ? valor.ToString(style, CultureInfo.CurrentCulture) : Convert.ToString(expression);
        }

        public static double ToDoubleSafe(string s)
        {
            double valor;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out valor) ? valor : 0;
        }
    }

    public static class DateTimeHelper
    {
        /// <summary>
        /// The date as VB turns a Date into text: the short date alone at midnight, else date and time.
        /// </summary>
        public static string ToString(DateTime d)
        {
            return d.TimeOfDay == TimeSpan.Zero ? d.ToShortDateString() : d.ToString(CultureInfo.CurrentCulture);
        }
    }
}

namespace UpgradeHelpers.DB
{
    public static class DbConnectionHelper
    {
        public const int TempoLimitePadrao = 30;

        public static void ResetCommandTimeOut(DbCommand cmd)
        {
            cmd.CommandTimeout = TempoLimitePadrao;
        }
    }

    public static class TransactionManager
    {
        /// <summary>
        /// A command on a SQLite connection runs inside the connection's open transaction by itself,
        /// so there is nothing to attach here.
        /// </summary>
        public static void SetCommandTransaction(DbCommand cmd)
        {
        }
    }
}

namespace UpgradeHelpers.DB.ADO
{
    public class ADORecordSetHelper
    {
        private readonly DataTable m_tabela;

        internal ADORecordSetHelper(DataTable tabela)
        {
            m_tabela = tabela;
        }

        public int RecordCount
        {
            get { return m_tabela.Rows.Count; }
        }

        public object GetField(string name)
        {
            return m_tabela.Rows[0][name];
        }
    }
}

namespace StdPlatBS100
{
    public class StdBSUtils
    {
        private static object Valor(object o)
        {
            return o is StdBE100.StdBECampo campo ? campo.Valor : o;
        }

        public string FStr(object o)
        {
            o = Valor(o);
            return o == null || o is DBNull ? "" : Convert.ToString(o, CultureInfo.CurrentCulture);
        }

        public double FDbl(object o)
        {
            string texto = FStr(o);
            double valor;
            return double.TryParse(texto, NumberStyles.Float, CultureInfo.CurrentCulture, out valor) ? valor : 0;
        }

        public int FInt(object o)
        {
            o = Valor(o);
            if (o is bool b)
            {
                return b ? -1 : 0;
            }
            return Convert.ToInt32(FDbl(o));
        }

        public bool FBool(object o)
        {
            o = Valor(o);
            return o is bool b ? b : TextoParaBool(FStr(o));
        }

        internal static bool TextoParaBool(string texto)
        {
            double numero;
            if (double.TryParse(texto, NumberStyles.Float, CultureInfo.InvariantCulture, out numero))
            {
                return numero != 0;
            }
            return string.Equals(texto.Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
