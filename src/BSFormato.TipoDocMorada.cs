/*
 * Checks whether an alternate document number begins with a sales document code, and reads a
 * customer's single alternate address, both through SQL run by m_objErpBSO.Consulta. ContemTipoDoc
 * tests prefixes of the number against DocumentosVenda, one prefix per distinct code length.
 * DaMoradaAlternativa accepts exactly one result row and raises ExpectedException otherwise.
 */
using Primavera.Platform.Collections;
using Primavera.Platform.Exceptions;
using StdBE100;
using System;
using Primavera.Platform.Helpers;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {
        /// <summary>
        /// Returns true at the first prefix that matches a document code. Any exception yields
        /// false, including a null strNumDocAlt once lengths exist.
        /// </summary>
        public bool ContemTipoDoc(string strNumDocAlt)
        {            
            bool blnContemTipoDoc = false;
            string strSQL = "";
            StdBELista objListaVerific = null;
            StdBELista objListaVerificCopia = null;
            int intTamanho = 0;
            bool existeDocumento = false;

            try
            {                
                existeDocumento = false;

                // Fetches each distinct code length, so the number is tried against codes of that
                // length only.
                strSQL = " SELECT DISTINCT LEN(Documento) Valor FROM DocumentosVenda ";

                objListaVerific = m_objErpBSO.Consulta(strSQL);

                if (objListaVerific.Vazia())
                {
                    existeDocumento = false;
                }
                else
                {                    
                    while ((!objListaVerific.NoFim()) && (!existeDocumento))
                    {                        
                        intTamanho = Convert.ToInt32(double.Parse(objListaVerific.Valor("Valor")));
                        // Example: with lengths 2 and 3 and "FAX123", tries "FA" and then "FAX". A
                        // number shorter than the length is compared whole. Single quotes are
                        // doubled to keep the literal intact.
                        strSQL = "SELECT DISTINCT Documento FROM DocumentosVenda WHERE Documento ='" + strNumDocAlt.Substring(0, Math.Min(intTamanho, strNumDocAlt.Length)).Replace("'", "''") + "'";                        
                        objListaVerificCopia = m_objErpBSO.Consulta(strSQL);                        
                        // A match ends the loop, so the remaining lengths are not queried.
                        existeDocumento = !(objListaVerificCopia.Vazia());
                        objListaVerific.Seguinte();
                    }
                }

                blnContemTipoDoc = existeDocumento;                               
                objListaVerific = null;
                objListaVerificCopia = null;
                strSQL = "";
                return blnContemTipoDoc;
            }
            catch
            {                
                strSQL = "";
                return blnContemTipoDoc;
            }
        }        

        private string DaMoradaAlternativa(string strTipoEntidade, string strEntidade)
        {
            string strSQL;
            strSQL = "SELECT MoradaAlternativa FROM ";

            // Only customer entities ("C") get a table and filter. A null entity is treated as
            // empty.
            if (strTipoEntidade == "C")
            {
                strSQL = strSQL + "MoradasAlternativasClientes " +
                                "WHERE Cliente = '" + (strEntidade ?? "").Replace("'", "''") + "' ";
            }
            StdBELista objLista = m_objErpBSO.Consulta(strSQL);

            //limitacoes da consulta
            if (objLista == null)
            {
                throw new ExpectedException(3000, "_DaDadosEntidade",
                                           m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14912,
                                                                                       "GCP"));
            }

            // Zero rows and more than one row both stop the integration, so a value is returned
            // only when the customer has exactly one alternate address.
            if (objLista.NumLinhas() == 0)
            {
                throw new ExpectedException(3000, "_DaDadosEntidade",
                                           m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(14912,
                                                                                    "GCP"));
            }

            if(objLista.NumLinhas() > 1)
            {
                throw new ExpectedException(3000, "_DaDadosEntidade",
                                                                                   "Não foi possível integrar a transação pois a entidade em causa tem mais do que uma morada alternativa. Só pode ter uma.");
            }

            return objLista.Valor("MoradaAlternativa");
        }
    }
}
