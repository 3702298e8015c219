/*
 * Defines string constants that name user-defined fields (all prefixed CDU_), a user-defined
 * table, XML template resource files, sales-order line change codes and order and invoice subtype
 * codes, so other code uses these names from one place instead of repeating literals. Every member
 * is const, so its value is copied into each calling assembly at compile time. A changed value
 * takes effect in that code only after it is rebuilt.
 */
namespace EVTEVIO
{
  /// <summary>
  /// With no access modifier the class is internal, so these names are visible only inside this
  /// assembly, and being static it cannot be instantiated.
  /// </summary>
  static class BSConstantes
  {
    //Campos UDFs
    public const string CDU_CODIGO_INTERNO_JM = "CDU_CodInternoJM";
    public const string CDU_CODIGO_JM_LOCAL_ENTREGA = "CDU_CodJMLocalEntrega";
    public const string CDU_NOME_ENTREGA = "CDU_NomeEntrega";
    public const string CDU_MORADA_ENTREGA = "CDU_MoradaEntrega";
    public const string CDU_CODPOSTAL_ENTREGA = "CDU_CodPostalEntrega";
    /// <summary>
    /// The constant's name and the field name it holds differ, so code using this constant reads
    /// and writes the field called CDU_LocalCodPostalEntrega.
    /// </summary>
    public const string CDU_LOCALIDADE_ENTREGA = "CDU_LocalCodPostalEntrega";
    public const string CDU_CODIGO_LOCALIZACAO = "CDU_CodigoLocalizacao";
    public const string CDU_NUM_DOC_DEVOLUCAO = "CDU_NumDocDevolucao";
    public const string CDU_PESO_MEDIO_EMBALAGEM = "CDU_PesoMedioEmbalagem";
    public const string CDU_UM_PESO_MEDIO_EMBALAGEM = "CDU_UMPesoMedioEmbalagem";
    public const string CDU_QUANT_EMBALAGENS = "CDU_QuantEmbalagens";
    public const string CDU_UM_QUANT_EMBALAGENS = "CDU_UMQuantEmbalagens";
    public const string CDU_TIPO_DOCUMENTO_JM = "CDU_TipoDocumentoJM";
    public const string CDU_QUALIFICADOR_RESIDUO = "CDU_Qualificador";
    public const string CDU_UNIDADE_MEDIDA_JM = "CDU_UnidadeMedidaJM";
    public const string CDU_TIPO_FACTURA_JM = "CDU_TipoFacturaJM";
    public const string CDU_IDTRANSB2B = "CDU_IdTransB2B";
    public const string CDU_TIPO_PAGAMENTO_JM = "CDU_TipoPagamentoJM";
    public const string CDU_CONTA_CAIXA_JM = "CDU_ContaCaixaJM";

    public const string CDU_NUMERO_ALTERACAO_JM = "CDU_NumeroAlteracaoJM";
    public const string CDU_ORDEM_ALTERACAO_JM = "CDU_OrdemAlteracaoJM";
    public const string CDU_DATA_ALTERACAO_JM = "CDU_DataAlteracaoJM";


    public const string CDU_ENTIDADERECEBIMENTO_JM = "CDU_EntidadeRecebimentoJM";

    public const string CDU_GENERALNOTE_JM = "CDU_GeneralNoteJM";

    public const string CDU_UNIDADE_BASE_JM = "CDU_UnBaseJM";

    public const string CDU_TOTAL_IEC = "CDU_TotalIEC";
    public const string CDU_PRECOLIQUIDO_IEC = "CDU_PrecoLiquidoIEC";
    public const string CDU_VALOR_IEC = "CDU_ValorIEC";
    public const string CDU_PRECOCOMECOTAXB2B = "CDU_PrecoComEcoTaxB2B";
    public const string CDU_DATADISPONIB = "CDU_DataDisponib";

    public const string CDU_IVADEVIDOADQ = "CDU_IVADevidoAdq";
    public const string CDU_GENERALNOTEFREETEXT = "CDU_GeneralNoteFreeText";
    public const string CDU_CODBARRASENTIDADE = "CDU_CodBarrasEntidade";
    public const string CDU_GLN_FORNECEDOR = "CDU_GLNFornecedor";

    /// <summary>
    /// The alternative unit, quantity and conversion factor field names form a set of three
    /// declared together.
    /// </summary>
    public const string CDU_UNIDADEALTERNATIVA = "CDU_UnidadeAlternativa";
    public const string CDU_QUANTIDADEALTERNATIVA = "CDU_QuantidadeAlternativa";
    public const string CDU_FACTORCONVERSAOALTERNATIVA = "CDU_FactorConversaoAlternativa";
    
    //Novas configurações
    public const string CDU_IGNORAELEMFIN = "CDU_IgnoraElemFin";
    public const string CDU_APLICADESCCOMERCINTEGRACAO = "CDU_AplicaDescComercIntegracao";
    public const string CDU_IGNORADESCARTB2B = "CDU_IgnoraDescArtB2B";

    public const string CDU_IVAART1 = "CDU_IVAArt1";

    public const string CDU_REFFACTURAORIG = "CDU_RefFacturaOrig";

    /// <summary>
    /// Unlike the other members, this constant is named in mixed case, matching the text of its
    /// value.
    /// </summary>
    public const string CDU_UltimoNumero = "CDU_UltimoNumero";

    //TDU
    public const string TDU_TTE_LIMITES_CRP = "TDU_TTE_LIMITES_CRP";

    //Templates
    public const string ASN_TEMPLATE = "ASN.Template.xml";
    /// <summary>
    /// Each document template has a line template with the same prefix plus ".Line": ASN, InvoiceJM
    /// and OrderRequestJM each come as a document file and a line file.
    /// </summary>
    public const string ASN_LINE_TEMPLATE = "ASN.Line.Template.xml";
    public const string INVOICE_TEMPLATE = "InvoiceJM.Template.xml";
    public const string INVOICE_LINE_TEMPLATE = "InvoiceJM.Line.Template.xml";
    public const string ORDERREQUEST_TEMPLATE = "OrderRequestJM.Template.xml";
    public const string ORDERREQUEST_LINE_TEMPLATE = "OrderRequestJM.Line.Template.xml";


    //Campo linha ordem de venda
    public const string B2B_DETAIL_CHANGE_CODE_NO_ACTION = "NoAction";
    /// <summary>
    /// Together with B2B_DETAIL_CHANGE_CODE_NO_ACTION these give four distinct change codes for a
    /// sales-order line.
    /// </summary>
    public const string B2B_DETAIL_CHANGE_CODE_ITEM_DELETED = "ItemDeleted";
    public const string B2B_DETAIL_CHANGE_CODE_ITEM_CHANGED = "ChangesToLineItems";
    public const string B2B_DETAIL_CHANGE_CODE_NEW_ITEM = "New";




    //Artigos Envio EGAR
    public const string ARTIGO_IEC = "IEC";



    //Order - TT_PUB_TIJ_ORDER_SUB_TYPE
    public const string Order_SubType_ZPM_PM2 = "ZPM-PM2";
    /// <summary>
    /// These subtypes belong to the TT_PUB_TIJ_ORDER_SUB_TYPE list named above. Three of them share
    /// the ZPM- prefix and differ only in the suffix.
    /// </summary>
    public const string Order_SubType_ZPM_PM3 = "ZPM-PM3";
    public const string Order_SubType_ZPM_PM4 = "ZPM-PM4";
    public const string Order_SubType_SRV = "SRV";
    public const string Order_SubType_NB = "NB";
    public const string Order_SubType_ZNB = "ZNB";
    public const string Order_SubType_ZOF = "ZOF";

    //Invoice - TT_PUB_TIJ_INVC_SUBTYPE
    public const string Invoice_SubType_SRV = "SRV";
    /// <summary>
    /// Invoice_SubType_SRV holds the same text "SRV" as Order_SubType_SRV, so a value of "SRV" on
    /// its own does not show which of the two lists it came from.
    /// </summary>
    public const string Invoice_SubType_MTC = "MTC";
  }
}
