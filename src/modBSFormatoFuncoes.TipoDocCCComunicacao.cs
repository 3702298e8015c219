/*
 * Finds the current-account document type for a document object or for a module and type code, and
 * reads one named value from an entity's communication parameters. Sales and purchase documents,
 * or modules "V" and "C", give 0. Other types are looked up in the current-accounts table, and
 * their TipoDocumento attribute is converted to an int; a type missing from the table also gives
 * 0. The parameter lookup loads the entity's XMLParametros attribute as XML and returns the text
 * of the first element with the requested name, raising ExpectedException 3000 when the record,
 * the XML or the element is missing.
 */
using ErpBS100;
using Primavera.Platform.Exceptions;
using System;
using System.Xml;
using UpgradeHelpers.Helpers;

namespace EVTEVIO
{
    internal static partial class modBSFormatoFuncoes
    {
        /// <summary>
        /// Current-account document types as DaTipoDocCCModulo returns them.
        /// </summary>
        internal static class EnumTipoDocCCModulo
        {
            // A settlement document type, whose user fields are those of the settlements.
            internal const int _TipoDocCC_PendentesRv = TTEConstantes.TIPODOCCC_LIQUIDACAO;
        }

        internal static int DaTipoDocCC(ErpBusinessService Motor, object objDocumento)
        {
            int DaTipoDocCC = 0;

            // Sales and purchase objects are filtered out first; any other object is read through
            // dynamic, so it must expose Tipodoc or the call fails at runtime.
            if ((objDocumento is VndBE100.VndBEDocumentosVenda) || (objDocumento is CmpBE100.CmpBEDocumentoCompra))
            {
                DaTipoDocCC = 0;
            }
            else if (Motor.PagamentosRecebimentos.TabCCorrentes.Existe(Convert.ToString(((dynamic)objDocumento).Tipodoc)))
            {
                DaTipoDocCC = Motor.DSO.Plat.Utils.FInt(Motor.PagamentosRecebimentos.TabCCorrentes.DaValorAtributo(Convert.ToString(((dynamic)objDocumento).Tipodoc), "TipoDocumento"));
            }
            else
            {
                DaTipoDocCC = 0;
            }

            return DaTipoDocCC;
        }

        internal static int DaTipoDocCCModulo(ErpBusinessService Motor, string strModulo, string strTipoDoc)
        {
            int DaTipoDocCCModulo = 0;

            // A null module is compared as an empty string, so it falls through to the table
            // lookup instead of throwing.
            if ((strModulo ?? "") == "V" || (strModulo ?? "") == "C")
            {
                DaTipoDocCCModulo = 0;
            }
            else if (Motor.PagamentosRecebimentos.TabCCorrentes.Existe(strTipoDoc))
            {
                DaTipoDocCCModulo = Motor.DSO.Plat.Utils.FInt(Motor.PagamentosRecebimentos.TabCCorrentes.DaValorAtributo(strTipoDoc, "TipoDocumento"));
            }
            else
            {
                DaTipoDocCCModulo = 0;
            }

            return DaTipoDocCCModulo;
        }

        /// <summary>
        /// strCodComunicacao is passed by ref to DaValorAtributo, so that call can change the
        /// caller's variable.
        /// </summary>
        internal static string DaValorAtributoComunicacaoEntidade(ErpBusinessService Motor, ref string strCodComunicacao, string strTipoEntidade, string strEntidade, string strAtributo)
        {
            string DaValorAtributoComunicacaoEntidade = "";
            XmlDocument XMLParametros = null;
            XmlNode XMLNode = null;

            try
            {
                XMLParametros = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the stored XML are
                // not fetched.
                XMLParametros.XmlResolver = null;

                if (!Motor.TransaccoesElectronicas.ComunicacaoEntidades.Existe(strCodComunicacao, strTipoEntidade, strEntidade))
                {
                    throw new ExpectedException(3000, "DaValorAtributoComunicacaoEntidade", Motor.DSO.Plat.Strings.Formata("Não foi possível obter os parâmetros de comunicação da entidade '@1@'.", strEntidade));
                }

                try
                {
                    // Parse errors are caught here so they surface as ExpectedException carrying
                    // the entity code and the parser message.
                    XMLParametros.LoadXml(UpgradeHelpers.Helpers.ReflectionHelper.GetPrimitiveValue<string>((Motor.TransaccoesElectronicas.ComunicacaoEntidades.DaValorAtributo(ref strCodComunicacao, strTipoEntidade, strEntidade, "XMLParametros"))));
                }
                catch (Exception Exc)
                {
                    throw new ExpectedException(3000, "DaValorAtributoComunicacaoEntidade", Motor.DSO.Plat.Strings.Formata("Erro ao carregar os parâmetros de comunicação da entidade '@1@': @2@", strEntidade, Exc.Message));
                }

                // The name goes into the XPath unchanged; "//X" matches an X element at any depth,
                // and the first one in document order wins.
                XMLNode = XMLParametros.SelectSingleNode("//" + strAtributo);

                if (XMLNode == null)
                {
                    throw new ExpectedException(3000, "DaValorAtributoComunicacaoEntidade", Motor.DSO.Plat.Strings.Formata("Não foi possível obter o atributo '@1@' para a entidade '@2@'.", strAtributo, strEntidade));
                }

                // InnerText joins the text of all descendants, so an empty element returns "".
                DaValorAtributoComunicacaoEntidade = XMLNode.InnerText;
                XMLParametros = null;
            }
            catch
            {
                // The exception is rethrown unchanged, so no value reaches the caller.
                DaValorAtributoComunicacaoEntidade = "";

                throw;
            }

            return DaValorAtributoComunicacaoEntidade;
        }
    }
}
