// Stand-in for the ERP host's standard business entities (StdBE100): field collections, user-field
// definitions and the query result list. Not the host's code; written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using UpgradeHelpers.DB.ADO;
using UpgradeHelpers.Helpers;

namespace StdBE100
{
    public class StdBECampo
    {
        public string Nome { get; set; }
        public object Valor { get; set; }
    }

    /// <summary>
    /// Fields by name (case-insensitive). Reading a field that is not there adds it empty, as a new
    /// document's user fields start empty.
    /// </summary>
    public class StdBECampos : IEnumerable
    {
        private readonly List<StdBECampo> m_lista = new List<StdBECampo>();

        public StdBECampo this[string nome]
        {
            get
            {
                StdBECampo campo = m_lista.Find(c => string.Equals(c.Nome, nome, StringComparison.OrdinalIgnoreCase));
                if (campo == null)
                {
                    campo = new StdBECampo { Nome = nome };
                    m_lista.Add(campo);
                }
                return campo;
            }
        }

        public bool Existe(string nome)
        {
            return m_lista.Exists(c => string.Equals(c.Nome, nome, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return m_lista.GetEnumerator();
        }
    }

    public class StdBEDefCampoUtil
    {
        public string Nome { get; set; }
        /// <summary>DBNull when the field has no default.</summary>
        public object ValorDefeito { get; set; }
    }

    public class StdBEDefCamposUtil : IEnumerable
    {
        internal readonly List<StdBEDefCampoUtil> Lista = new List<StdBEDefCampoUtil>();

        public bool Existe(string nome)
        {
            return Lista.Exists(c => string.Equals(c.Nome, nome, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return Lista.GetEnumerator();
        }
    }

    /// <summary>
    /// Rows of a query, read into memory, with a cursor on the current row.
    /// </summary>
    public class StdBELista
    {
        private readonly DataTable m_tabela;
        private int m_linha;

        internal StdBELista(DataTable tabela)
        {
            m_tabela = tabela;
        }

        public int NumLinhas()
        {
            return m_tabela.Rows.Count;
        }

        public bool Vazia()
        {
            return m_tabela.Rows.Count == 0;
        }

        public bool NoFim()
        {
            return m_linha >= m_tabela.Rows.Count;
        }

        public void Seguinte()
        {
            m_linha++;
        }

        /// <summary>
        /// The current row's value as the host's variant hands it on: its text, or null for NULL.
        /// </summary>
        public dynamic Valor(string coluna)
        {
            object valor = m_tabela.Rows[m_linha][coluna];
            return valor is DBNull ? null : Convert.ToString(valor, CultureInfo.CurrentCulture);
        }

        public T DaValor<T>(string coluna)
        {
            return ReflectionHelper.GetPrimitiveValue<T>(m_tabela.Rows[m_linha][coluna]);
        }

        public ADORecordSetHelper DataSet
        {
            get { return new ADORecordSetHelper(m_tabela); }
        }
    }

    public class StdBETipos
    {
        public enum EnumLocalizacaoSede
        {
            _Continente = 0,
            _Madeira = 1,
            _Açores = 2,
            EsSedeNoPais = 3,
            EsNoMesmoPais = 4,
            EsUE = 5,
            EsForaUE = 6,
            EsForaUEMoz = 7,
            EsForaUECabVerde = 8,
            EsForaUEGuineBissau = 9,
            EsForaUESaoTome = 10,
            EsForaUEEspanha = 11,
            EsForaUEBrasil = 12,
            EsForaUEFrancha = 13,
            EsForaUEKenia = 14,
            EsForaUEEmiratosArabesUnidos = 15,
            EsForaUEArabiaSaudita = 16,
            EsForaUEQatar = 17
        }
    }
}
