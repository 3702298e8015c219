/*
 * Resolves an incoming document reference to one existing ERP document and returns its number,
 * series and type through ref parameters; two of the three methods also return a module. Each
 * method turns the reference kind, or the presence of the debit filter, into a SQL query. The
 * queries search CabecDoc rows (tagged 'V'), CabecCompras rows (tagged 'C'), or both, and some of
 * them join Pendentes so that a match needs a pending entry. Queries run through
 * m_objErpBSO.Consulta within the current branch, Filiais.CodigoFilial. Exactly one row must
 * match: no row or several rows raise an ExpectedException with code 3000 and a localized TTE
 * message.
 */
using ErpBS100;
using StdBE100;
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Xml.Schema;
using Microsoft.VisualBasic;

namespace EVTEVIO
{
    public partial class BSFormato : ITTEBS100.ITTEBSTransB2BXml
    {


        //#########################################################
        //###### numero do documento e a serie
        //#########################################################
        private Object DaNumDocSerie(ref string strTipoDoc, ref string strNumdoc, ref string strSerieDoc, ref string strModulo, double dblTotalDoc, string strPrimaryRef, string strSupportingRef, ref bool blnCredito)
        {
            // Results go back through the ref parameters, and the method itself returns null.
            // strTipoDoc comes in as the reference kind and leaves as the ERP document type of the
            // matched row. blnCredito is set true only for "CreditReference".
            string strSql;
            StdBELista objLista;

            try
            {

                switch (strTipoDoc)
                {
                    // The debit case searches only CabecCompras for the current entity, matching
                    // NumDocExterno against either reference. It uses a type from
                    // DaTipoDocumentoERP and has no Pendentes join.
                    case "DebitReference":
                        blnCredito = false;
                        strTipoDoc = DaTipoDocumentoERP("JM", "381", false);
                        strSql = "SELECT NumDoc, Serie, TipoDoc, 'C' Modulo " + Environment.NewLine +
                                   "FROM CabecCompras " + Environment.NewLine +
                                   "WHERE Entidade = '@1@' " + Environment.NewLine +
                                   "AND TipoDoc = '@2@' " + Environment.NewLine +
                                   "AND (NumDocExterno = '@3@' OR NumDocExterno = '@4@') " + Environment.NewLine +
                                   "AND Filial = '@5@'";
                        // FormatSQL fills @1@ to @5@ in order with the entity, the converted type,
                        // the primary reference, the supporting reference and the branch code.
                        strSql = m_objErpBSO.DSO.Plat.Sql.FormatSQL(strSql, m_objDocumento.Entidade, strTipoDoc, strPrimaryRef, strSupportingRef, m_objErpBSO.Base.Filiais.CodigoFilial);
                        break;
                    case "CreditReference":
                        blnCredito = true;
                        // The credit case unions two searches. The first finds CabecDoc rows whose
                        // Referencia matches and that have a customer ('C') pending entry. The
                        // second finds CabecCompras rows whose RefDocOrig matches and that have a
                        // supplier ('F') pending entry, joined on P.NumDocInt.
                        strSql = "SELECT CD.NumDoc, CD.Serie, CD.TipoDoc, 'V' Modulo " + Environment.NewLine +
                                   "FROM CabecDoc CD " + Environment.NewLine +
                                   "INNER JOIN Pendentes P on (CD.NumDoc = P.NumDoc AND CD.TipoDoc = P.TipoDoc AND CD.Entidade = P.Entidade AND CD.Serie = P.Serie) " + Environment.NewLine +
                                   "WHERE CD.Entidade = '@1@' " + Environment.NewLine +
                                   "AND (CD.Referencia = '@2@' OR CD.Referencia = '@3@') " + Environment.NewLine +
                                   "AND CD.Filial = '@4@' " + Environment.NewLine +
                                   "AND P.Modulo = 'V' AND P.TipoEntidade = 'C'" + Environment.NewLine;
                        strSql += "UNION" + Environment.NewLine;
                        // This purchase half filters by reference and branch only, not by entity.
                        strSql += "SELECT CC.NumDoc, CC.Serie, CC.TipoDoc, 'C' Modulo" + Environment.NewLine +
                                  "FROM CabecCompras CC" + Environment.NewLine +
                                  "INNER JOIN Pendentes P ON (CC.NumDoc = P.NumDocInt AND CC.TipoDoc = P.TipoDoc AND CC.Entidade = P.Entidade AND CC.Serie = P.Serie)" + Environment.NewLine +
                                  "WHERE (CC.RefDocOrig = '@2@' OR CC.RefDocOrig = '@3@') " + Environment.NewLine +
                                  "AND CC.Filial = '@4@' " + Environment.NewLine +
                                  "AND P.Modulo = 'C' AND P.TipoEntidade = 'F'" + Environment.NewLine;
                        // The entity and both references pass through EscapaTextoSql before they
                        // fill @1@ to @3@. The branch code fills @4@ as it is.
                        strSql = m_objErpBSO.DSO.Plat.Strings.Formata(strSql, EscapaTextoSql(m_objDocumento.Entidade), EscapaTextoSql(strPrimaryRef), EscapaTextoSql(strSupportingRef), m_objErpBSO.Base.Filiais.CodigoFilial, dblTotalDoc.ToString().Replace(",", "."), m_objDocumento.TipoEntidade);
                        break;
                    default:
                        // Any other reference kind leaves the query empty, and it is still passed
                        // to Consulta below.
                        strSql = System.String.Empty;
                        break;
                }

                // A null result or zero rows raise resource message 66, and more than one row
                // raises 67. A reference must therefore resolve to exactly one document.
                objLista = m_objErpBSO.Consulta(strSql);
                if (objLista == null)
                {
                    throw (new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaNumDocSerie", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(66, "TTE")));
                }
                else
                {
                    if (objLista.NumLinhas() == 0)
                    {
                        throw (new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaNumDocSerie", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(66, "TTE")));
                    }
                    else
                    {
                        if (objLista.NumLinhas() > 1)
                        {
                            throw (new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaNumDocSerie", m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(67, "TTE")));
                        }
                        else
                        {
                            // FStr converts each column to a string before it overwrites the
                            // caller's variable. strModulo receives the literal 'V' or 'C' from
                            // the query.
                            strNumdoc = m_objErpBSO.DSO.Plat.Utils.FStr(objLista.Valor("NumDoc"));
                            strSerieDoc = m_objErpBSO.DSO.Plat.Utils.FStr(objLista.Valor("Serie"));
                            strTipoDoc = m_objErpBSO.DSO.Plat.Utils.FStr(objLista.Valor("TipoDoc"));
                            strModulo = m_objErpBSO.DSO.Plat.Utils.FStr(objLista.Valor("Modulo"));
                        }
                    }
                }
                objLista = null;
            }
            catch
            {
                // Exceptions, including the ExpectedExceptions above, propagate unchanged to the
                // caller.
                throw;
            }
            return null;
        }





        /// <summary>
        /// Finds the document that a remittance advice line refers to and returns it through the
        /// ref parameters. tipoDoc is read only to decide the receivables filter and is then
        /// overwritten. total appears only in the not-found message.
        /// </summary>
        private void DaDadosDocumentoParaLinhaRemittanceAdvice(ref string tipoDoc, ref string serie, ref string numDoc,
                                                              ref string modulo, double total, string primaryRef, string supportRef)
        {
            // A sales row matches when Referencia equals either reference, or when either
            // reference equals the concatenated key TipoDoc+Serie+NumDoc. For example, type "FA",
            // series "A" and number 15 match the text "FAA15". A purchase row matches only on
            // RefDocOrig and also needs a DocumentosCompra row for its type. Neither half filters
            // by entity. @1@ and @2@ are the references and @3@ is the branch.
            string sqlQuery = "SELECT      " +
                         "		        CD.NumDoc, " +
                         "		        CD.Serie, " +
                         "		        CD.TipoDoc, " +
                         "		        'V' Modulo, " +
                         "              CD.Referencia Referencia " +
                         "FROM        CabecDoc CD " +
                         "INNER JOIN  Pendentes P on (CD.NumDoc = P.NumDoc AND CD.TipoDoc = P.TipoDoc AND CD.Entidade = P.Entidade AND CD.Serie = P.Serie) " +
                         "WHERE " +
                         " 	 	   P.Modulo = 'V' " +
                         " 		   AND P.TipoEntidade = 'C' " +
                         " 		   AND ( " +
                         " 		    CD.Referencia = '@1@' " +
                         " 		    OR " +
                         " 		    CD.Referencia = '@2@' " +
                         " 		    OR " +
                         "	        (CAST(CD.TipoDoc as varchar(5)) + cast(CD.Serie as varchar(5)) + cast(CD.NumDoc as varchar(16)) = '@1@') " +
                         "	        OR " +
                         "	        (CAST(CD.TipoDoc as varchar(5)) + cast(CD.Serie as varchar(5)) + cast(CD.NumDoc as varchar(16)) = '@2@') " +
                         " 		   ) " +
                         "AND         CD.Filial = '@3@' " +
                         "UNION " +
                         "SELECT      " +
                         "		        CC.NumDoc, " +
                         "		        CC.Serie, " +
                         "		        CC.TipoDoc, " +
                         "		        'C' Modulo, " +
                         "              CC.RefDocOrig Referencia " +
                         "FROM        CabecCompras CC " +
                         "INNER JOIN  Pendentes P ON (CC.NumDoc = P.NumDocInt AND CC.TipoDoc = P.TipoDoc AND CC.Entidade = P.Entidade AND CC.Serie = P.Serie) " +
                         "INNER JOIN DocumentosCompra DC ON CC.TipoDoc = DC.Documento " +
                         "WHERE       " +
                         "		        (CC.RefDocOrig = '@1@' OR CC.RefDocOrig = '@2@') " +
                         "		        AND P.Modulo = 'C' AND P.TipoEntidade = 'F' " +
                         "		        AND CC.Filial = '@3@' ";

            // The clause is appended at the very end, so it restricts only the second SELECT of
            // the UNION, the CabecCompras half.
            if (tipoDoc == "DebitReference")
            {
                //apenas recebimentos
                sqlQuery += "AND Dc.PagarReceber = 'R' ";
            }

            // Both references are escaped before substitution, and the branch code is inserted as
            // it is.
            sqlQuery = m_objErpBSO.DSO.Plat.Strings.Formata(sqlQuery, EscapaTextoSql(primaryRef), EscapaTextoSql(supportRef), m_objErpBSO.Base.Filiais.CodigoFilial);

            StdBELista listaDoc = m_objErpBSO.Consulta(sqlQuery);

            // A null result and an empty result share one error: resource 277, formatted with both
            // references and the total.
            if (listaDoc == null || listaDoc.NumLinhas() == 0)
            {
                throw (new Primavera.Platform.Exceptions.ExpectedException(3000, "DaDadosDocumentoParaLinhaRemittanceAdvice", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(277, "TTE"), primaryRef, supportRef, total)));
            }

            // Several matches raise resource 278 with the primary reference instead of picking one
            // row.
            if (listaDoc.NumLinhas() > 1)
            {
                throw (new Primavera.Platform.Exceptions.ExpectedException(3000, "DaDadosDocumentoParaLinhaRemittanceAdvice", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(278, "TTE"), primaryRef)));
            }

            // DaValor<string> reads the single row. Modulo holds 'V' or 'C', depending on which
            // half of the UNION matched.
            numDoc = listaDoc.DaValor<string>("NumDoc");
            serie = listaDoc.DaValor<string>("Serie");
            tipoDoc = listaDoc.DaValor<string>("TipoDoc");
            modulo = listaDoc.DaValor<string>("Modulo");
        }



        //#########################################################
        //###### numero do documento e a serie
        //#########################################################
        private Object DaNumDocSerieNewReference(ref string strTipoDoc, ref string strNumdoc, ref string strSerieDoc, double dblTotalDoc, string strVRef, ref bool blnCredito)
        {
            // Resolves one reference string against CabecDoc only, using the concatenated key
            // TipoDoc+Serie+NumDoc in the current branch. Results go back through the ref
            // parameters, the method returns null, and no module is returned.
            string strSql;
            StdBELista objLista;

            try
            {

                switch (strTipoDoc)
                {
                    case "DebitReference":
                        // strTipoDoc is converted here, but the debit query does not use it. The
                        // final value comes from the matched row.
                        strTipoDoc = DaTipoDocumentoERP("JM", "381", false);
                        blnCredito = false;
                        // The debit query needs only the key and the branch, with no Pendentes
                        // join. For example, strVRef "FAA15" finds type "FA", series "A", number
                        // 15.
                        strSql = "SELECT NumDoc, Serie, TipoDoc FROM CabecDoc WHERE CAST(TipoDoc as varchar(5)) + cast(Serie as varchar(5)) + cast(NumDoc as varchar(16)) = '" + EscapaTextoSql(strVRef) + "' AND Filial = '" + m_objErpBSO.Base.Filiais.CodigoFilial + "'";
                        break;
                    case "CreditReference":
                        blnCredito = true;
                        // The credit query also requires a customer pending entry of module 'V'
                        // whose ValorTotal equals the negated total, written with a dot separator.
                        // For example, a total of 125,5 under a comma-decimal culture gives
                        // "P.ValorTotal = -125.5".
                        strSql = "SELECT CD.NumDoc, CD.Serie, CD.TipoDoc FROM CabecDoc CD INNER JOIN Pendentes P on (CD.NumDoc = P.NumDoc AND CD.TipoDoc = P.TipoDoc AND CD.Entidade = P.Entidade AND CD.Serie = P.Serie) WHERE CAST(CD.TipoDoc as varchar(5)) + cast(CD.Serie as varchar(5)) + cast(CD.NumDoc as varchar(16)) = '" + EscapaTextoSql(strVRef) + "' and CD.Filial = '" + m_objErpBSO.Base.Filiais.CodigoFilial + "' and P.ValorTotal = -" + dblTotalDoc.ToString().Replace(",", ".") + " and P.Modulo = 'V' and P.TipoEntidade = 'C'";
                        strSql = m_objErpBSO.DSO.Plat.Strings.Formata(strSql, dblTotalDoc);
                        break;
                    default:
                        strSql="";
                        break;
                }

                // A null result or zero rows raise resource 277 and more than one row raises 278,
                // each formatted with strVRef.
                objLista = m_objErpBSO.Consulta(strSql);

                if (objLista == null)
                {
                    throw (new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaNumDocSerieNewReference", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(277, "TTE"), strVRef)));
                }

                if (objLista.NumLinhas() == 0)
                {
                    throw (new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaNumDocSerieNewReference", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(277, "TTE"), strVRef)));
                }

                if (objLista.NumLinhas() > 1)
                {
                    throw (new Primavera.Platform.Exceptions.ExpectedException(3000, "_DaNumDocSerieNewReference", m_objErpBSO.DSO.Plat.Strings.Formata(m_objErpBSO.DSO.Plat.Localizacao.DaResStringApl(278, "TTE"), strVRef)));
                }


                // The row's columns overwrite the caller's variables, so strTipoDoc now holds the
                // ERP type instead of the reference kind.
                strNumdoc = objLista.Valor("NumDoc");
                strSerieDoc = objLista.Valor("Serie");
                strTipoDoc = objLista.Valor("TipoDoc");
                objLista = null;
            }
            catch
            {
                throw;
            }
            return null;
        }
    }
}
