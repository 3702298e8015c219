/*
 * Keeps an ordered list of unit mappings, each pairing a unit code with a counterpart code, and
 * translates between the two sides. Items sit in a PrimaveraOrderedDictionary under fresh GUID
 * keys, so they are reached by position rather than by key, and the public members take 1-based
 * indexes. DaUnidadeJM and DaUnidadePRI scan the values in insertion order and return the first
 * match, or an empty string when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.VisualBasic;
using System.Linq;


using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.CSharp.RuntimeBinder;

using UpgradeHelpers.Helpers;

using Primavera.Platform.Collections;

namespace EVTEVIO
{
	[DefaultMember("GetEdita")]
	public class BEMapUnidades: IEnumerable
	{
        private PrimaveraOrderedDictionary mCol = null;

        public object Insere(BEMapUnidade objMapUnidade)
		{
                ((System.Collections.Specialized.OrderedDictionary) mCol).Add(Guid.NewGuid().ToString(), objMapUnidade);

            return null;
		}
		
		public BEMapUnidade GetEdita(int Index)
		{			
            // Index is 1-based: GetEdita(1) reads position 0, and 0 or a value above NumItens is
            // out of range.
            return (BEMapUnidade) mCol[Index - 1];
		}			
		
        public IEnumerator GetEnumerator()
		{
            return ((System.Collections.Specialized.OrderedDictionary)mCol).Values.GetEnumerator();
		}
		
		public void Remove(int Index)
		{
            ((System.Collections.Specialized.OrderedDictionary)mCol).RemoveAt(Index-1);
		}
		
		public int NumItens
		{
			get
			{
                return (((System.Collections.Specialized.OrderedDictionary)mCol).Count);
			}
		}
		
		public void RemoveTodos()
		{			
            mCol = null;

            

            mCol = new PrimaveraOrderedDictionary();
		}
		
		public BEMapUnidades()
		{
            mCol = new PrimaveraOrderedDictionary();
		}
		
		~BEMapUnidades()
		{
			mCol = null;
		}

		public string DaUnidadeJM(string strUnidade)
		{
            string unidadeJM = "";

            foreach (BEMapUnidade mapUnidade in ((System.Collections.Specialized.OrderedDictionary)mCol).Values)
            {
                if (mapUnidade.Unidade == strUnidade)
                {
                    string strUnidadeJM = mapUnidade.UnidadeJM;
                    // Only the returned value is trimmed; strUnidadeJM is a local copy, so the
                    // stored UnidadeJM stays unchanged.
                    unidadeJM = TrataUnidadeJM(ref strUnidadeJM);
                    return unidadeJM;
                }
            }


            return unidadeJM;
		}

        public string DaUnidadePRI(string strUnidadeJM)
        {
            string unidade = "";            

            foreach (BEMapUnidade mapUnidade in ((System.Collections.Specialized.OrderedDictionary)mCol).Values)
            {
                // Compares against the stored UnidadeJM as is, without the '$' trimming that
                // DaUnidadeJM applies.
                if (mapUnidade.UnidadeJM == strUnidadeJM)
                {
                    unidade = mapUnidade.Unidade;
                    return unidade;
                }
            }


            return unidade;
        }

        /// <summary>
        /// Cuts the text at the first '$': for "KG$1", IndexOf gives 2, intPosicao is 3 and
        /// Substring(0, 2) yields "KG". With no '$', intPosicao is 0 and the text comes back
        /// unchanged.
        /// </summary>
        private string TrataUnidadeJM(ref string strUnidade)
        {
            int intPosicao;

            intPosicao = strUnidade.IndexOf('$') + 1;

            if (intPosicao > 0)
            {
                strUnidade = strUnidade.Substring(0, Math.Min(intPosicao - 1, strUnidade.Length));
            }

            return strUnidade;
                       
        }
	}





    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through IBEMapUnidade; both
    /// codes start as empty strings.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("7706C881-74D3-48BC-BDDE-9CB85988608A")]
    [ComVisible(true)]

    public class BEMapUnidade : IBEMapUnidade
    {        
        private string mUnidade = "";
        public string Unidade
        {
            get { return mUnidade; }
            set { mUnidade = value; }
        }

        private string mUnidadeJM = "";
        public string UnidadeJM
        {
            get { return mUnidadeJM; }
            set { mUnidadeJM = value; }
        }
    }   

	
}
