namespace EVTEVIO
{
  /// <summary>
  /// Shared names and codes for the electronic transactions module: form filters, modules, tables,
  /// browser layouts, document types, user exits and service settings.
  /// </summary>
  static class TTEConstantes
  {
    //Nomes dos campos definidos no Formulário
    public const string FILTRO_DATAFINAL = "DataFinal";
    /// <summary>
    /// These must match the field names defined on the filter form. A value with no matching form
    /// field is not resolved.
    /// </summary>
    public const string FILTRO_DATAINICIAL = "DataInicial";
    public const string FILTRO_DATA = "Data";
    public const string FILTRO_ENTIDADE = "Entidade";
    public const string FILTRO_CODAPA = "CodigoAPA";
    public const string FILTRO_NUMERO = "Numero";
    public const string FILTRO_IGNORADAS = "IncluiIgnoradas";
    public const string FILTRO_DATACOM = "DataComunicacao";
    public const string FILTRO_DATADOC = "DataDoc";

    //Tipos de Remetente
    public const string TIPO_REMETENTE_PRODUTOR_ESTABELECIMENTO = "PRODUTOR_ESTABELECIMENTO";
    public const string TIPO_REMETENTE_ENTIDADE_GESTORA = "ENTIDADE_GESTORA";
    public const string TIPO_REMETENTE_ACORDOS_VOLUNTARIOS = "ACORDOS_VOLUNTARIOS";
    public const string TIPO_REMETENTE_OLEOS_ALIMENTARES = "OLEOS_ALIMENTARES";
    public const string TIPO_REMETENTE_EX_SITU = "EX_SITU";
    public const string TIPO_REMETENTE_PRESTADOR_SERVICOS = "PRESTADOR_SERVICOS";
    public const string TIPO_REMETENTE_OBRAS_RCD = "OBRAS_RCD";
    public const string TIPO_REMETENTE_VEICULOS_FIM_VIDA = "VEICULOS_FIM_VIDA";

    //Versão TTE
    public const string TTE_VERSAO_ANTERIOR = "07.00";
    /// <summary>
    /// Versions are stored as text labels. Treat them as labels only and do not read an order from
    /// their digits.
    /// </summary>
    public const string TTE_VERSAO_ACTUAL = "01.00";

    //Versión Esquema
    public const string SCHEMA_VERSION = "1.00";

    //Abreviaturas de Identificação de Aplicações
    public const string cABRV_TTE = "TTE";                      //Transações Electrónicas
    public const string cABRV_APL = "GCP";                      //Gestão Comercial
    public const string cABRV_CMP = "CMP";                      //Compras
    public const string cABRV_VND = "VND";                      //Vendas

    //Abreviaturas dos Sub-Módulos do TseTransElectronicas
    public const string C_ABVT_APL_CBL = "CBL";                 //Contabilidade                
    public const string cABRV_SMOD_TECTEL = "TEC.TEL";
    public const string cABRV_SMOD_TECTELFC = "LOG.CMP";

    //Referências para SUBMENUS, MENUS e UTILITÁRIOS (Para substituir nos sitios onde são atribuídos os direitos de acesso)
    public const string cSUBMENU_B2B_TRANS_ELECTRONICAS = "submnuB2BTransElectronicas";
    public const string cMENU_B2B_TTE_TRANS = "mnuB2BTTETrans";
    public const string cMENU_B2B_TTE_MAPEAMENTOS = "mnuB2BMapeamentos";
    public const string cMENU_B2B_TTE_LISTA_UNIDADESINTEGRACAO = "mnuB2BListaUnidadesIntegracao";
    public const string cMENU_B2B_TTE_UNIDADESINTEGRACAO = "mnuB2BUnidadesIntegracao";
    public const string cMENU_B2B_TTE_LISTA_RELUNIDADES = "mnuB2BListaRelUnidades";
    public const string cMENU_B2B_TTE_RELUNIDADES = "mnuB2BRelUnidades";
    public const string cMENU_B2B_TTE_VERIFICARENCOMENDAS = "mnuB2BVerificarEncomendas";
    public const string cUTIL_B2B_TTE_ASSOCIAARTIGOS = "utilB2BAssociaArtigos";
    public const string cUTIL_B2B_TTE_ASSOCIAARTIGOSFORNECEDOR = "utilB2BAssociaArtigosFornecedor";

    //Referências do Menú - Comunicação com EGAR
    public const string cMENU_B2B_TTE_COMUNICACAOEGAR = "mnuB2BTTEComunicacaoEgar";

    //Referências do Menú - Guias Transportador
    public const string cBTN_EGAR_TTE_CRIAGUIATRANSPORTADOR = "btnCriaGuiaTransportador";
    public const string cMENU_B2B_TTE_NOVAGUIA = "mnuNovaGuiaEgar";
    public const string cMENU_B2B_TTE_DETALHEGUIARESIDUOS = "mnuDetalheGuiaResiduos";

    //Referências do Menú associado à integração inicial AP
    public const string cMENU_B2B_TTE_INTEGRAAP = "mnuB2BIntegraAP";

    //Referências dos Modulos
    public const string MODULO_CCT = "M"; //Contas Correntes
    /// <summary>
    /// Module codes have one or more letters ("M", "EC", "CRM"), so compare the whole code and
    /// never just its first character.
    /// </summary>
    public const string MODULO_COMPRAS = "C"; //Compras
    public const string MODULO_CONTABILIDADE = "L"; //Contabilidade
    public const string MODULO_CRM = "CRM"; //CRM
    public const string MODULO_ENC_CLIENTES = "EC"; //Encomendas de Clientes
    public const string MODULO_ENC_FORNECEDORES = "EF"; //Encomendas a Fornecedores
    public const string MODULO_FACTORING = "F"; //Factoring
    public const string MODULO_INTERNOS = "N"; //Internos
    public const string MODULO_POS = "POS"; //POS
    public const string MODULO_PRODUCAO = "P"; //Produção
    public const string MODULO_STOCKS = "S"; //Stocks
    public const string MODULO_TESOURARIA = "B"; //Tesouraria
    public const string MODULO_VENDAS = "V"; //Vendas

    //STK_TIPODOCMOVIMENTO
    public const int STK_TIPODOC_TRANSFERENCIA = 3;
    public const int STK_TIPODOC_COMPOSICAO = 4;
    public const int STK_TIPODOC_DECOMPOSICAO = 5;

    //CCC_TIPODOCCORRENTECFG
    public const int TIPODOCCC_PENDENTE = 1;
    public const int TIPODOCCC_ADIANTAMENTO = 2;
    public const int TIPODOCCC_LIQUIDACAO = 3;
    public const int TIPODOCCC_TRANSFERENCIA = 5;
    public const int TIPODOCCC_VALOREXCESSO = 9;

    //Tipo de Entidade
    public const string TIPOENTIDADE_CLIENTE = "C";   // cliente
    public const string TIPOENTIDADE_FORNECEDOR = "F";   // fornecedor
    public const string TIPOENTIDADE_OUTROTERCEIRO = "O";   // outro terceiro
    public const string TIPOENTIDADE_OUTROTERCEIRODEVEDOR = "D";   // outro terceiro devedor
    public const string TIPOENTIDADE_OUTROTERCEIROCREDOR = "R";   // outro terceiro credor 
    public const string TIPOENTIDADE_SOCIO = "S";   // socio
    public const string TIPOENTIDADE_ENTIDADEPUBLICA = "E";   // Entidade pública
    public const string TIPOENTIDADE_FORNECEDOREIMOBILIZADO = "I"; // fornecedor de imobilizado

    //GCP_LIN_DOCLINHASOPCAO
    public const string LINHA_DESC_MERCADORIAS = "40";
    public const string LINHA_DESC_SERVICOS = "41";
    public const string LINHA_ACERTOS = "30";
    public const string LINHA_PORTES = "50";
    public const string LINHA_OUTROS_SERVICOS = "51";
    public const string LINHA_ADIANTAMENTOS = "90";
    public const string LINHA_COMENTARIO = "60";
    public const string LINHA_COMENTARIO_ARTIGO = "65";
    public const string LINHA_CUSTOSADICIONAIS = "70";
    public const string LINHA_DIF_CALCULO = "80";

    public const string TIPODOC_PAGAR = "P";
    public const string TIPODOC_RECEBER = "R";

    public const string OPER_DINAMICAS_DESC_VISUALIZAR = "Visualizar";
    public const string OPER_DINAMICAS_ENT_DOCVENDAS = "Documentos de Venda";
    public const string OPER_DINAMICAS_ENT_DOCCOMPRAS = "Documentos de Compra";
    public const string OPER_DINAMICAS_ENT_DOCCCT = "Documentos de Conta Corrente";

    public const string CAT_Cliente = "Clientes";
    public const string CAT_Fornecedor = "Fornecedores";
    public const string CAT_Socio = "Socios";
    public const string CAT_EntidadePublica = "EntidadesPublicas";
    public const string CAT_OutroTerceiro = "OutrosTerceiros";
    public const string CAT_TabDocCCT = "DocumentosCCT";
    public const string CAT_TabDocVendas = "DocumentosVenda";
    public const string CAT_TabDocBNC = "DocumentosBancos";
    public const string CAT_ContaBNC = "ContasBancarias";
    public const string CAT_RubricasCCT = "RubricasCCT";
    public const string CAT_Artigo = "Artigo";

    public const string cMENU_TAB_DOC_CC = "mnuTabDocumentosCCT";
    public const string cMENU_TAB_RUBRICASCC = "mnuTabRubricasCCT";
    public const string cMENU_TAB_MOVIMENTOS_BANCARIOS = "mnuTabDocumentosBancos";
    public const string cMENU_TAB_CONTAS_BANCARIAS = "mnuTabContasBancarias";
    public const string cMENU_TAB_DOC_VENDA = "mnuTabDocumentosVenda";

    //Referências das tabelas que armazenam pareamentos
    public const string LOG_B2BAnexo = "B2BAnexo";
    public const string LOG_CHAVE_B2BAnexo = "";

    //COMUNICAÇÃO
    public const string LOG_B2BMailConfig = "B2BMailConfig ";
    public const string LOG_CHAVE_B2BMailConfig = "";

    public const string LOG_B2BMail = "B2BMail ";
    public const string LOG_CHAVE_B2BMail = "";

    /// <summary>
    /// Each table name is paired with the name of its key column in the LOG_CHAVE_ constant that
    /// follows it.
    /// </summary>
    public const string LOG_B2BTransacao = "B2BTransacao";
    public const string LOG_CHAVE_B2BTransacao = "ID";

    public const string LOG_B2BNotificacaoAnexo = "B2BNotificacaoAnexo";
    public const string LOG_CHAVE_B2BNotificacaoAnexo = "ID";

    public const string LOG_B2BTransacaoAnexo = "B2BTransacaoAnexo";
    public const string LOG_CHAVE_B2BTransacaoAnexo = "ID";


    public const string LOG_B2BNotificacao = "B2BNotificacao";
    public const string LOG_CHAVE_B2BNotificacao = "ID";


    // Mapeamentos

    public const string LOG_B2BTipoNotificacao = "B2BTiposNotificacao";
    public const string LOG_CHAVE_B2BTipoNotificacao = "ID";

    public const string LOG_B2BTipoTransaccao = "B2BTiposTrans";
    public const string LOG_CHAVE_B2BTipoTransaccao = "ID";


    public const string LOG_ParametrosB2B = "ParametrosB2B";
    public const string LOG_CHAVE_ParametrosB2B = "ID";

    public const string LOG_B2BEquivalencia = "B2BEquivalencia";
    public const string LOG_CHAVE_B2BEquivalencia = "ID";

    public const string LOG_EntidadeUNIntegracao = "B2BEntidadeUNIntegracao";
    
		//Novos Parâmetros B2B para controlo de alertas 
    public const string LOG_ParametrosB2BAlertas = "ParametrosB2BAlertas";
    public const string LOG_CHAVE_ParametrosB2BAlertas = "ID";


    //Estrutura do ficheiro de configuração da comunicação com a AT
    public const string LOG_ATParametros = "ATParametros";
    public const string LOG_CHAVE_ATParametros = "ID";

    // Transações AT
    public const string LOG_ATTransacao = "ATTransacao";
    public const string LOG_CHAVE_ATTransacao = "ID";

    //Estrutura do ficheiro de configuração da aplicação TX
    public const string LOG_PayParametros = "PayParametros";
    public const string LOG_CHAVE_PayParametros = "ID";

    // Transações Pagamentos Eletrónicos
    public const string LOG_PayTransacao = "PayTransacao";
    public const string LOG_CHAVE_PayTransacao = "ID";

    // Notificações Pagamentos Eletrónicos
    public const string LOG_PayNotificacao = "PayNotificacao";
    public const string LOG_CHAVE_PayNotificacao = "ID";

    //Tabela Ligações
    public const string LOG_CHAVE_REGISTOCOMUNICACOES = "ID";

    //Tabela Registo Comunicações - para EGAR
    public const string LOG_REGISTOCOMUNICACOES = "RegistoComunicacoes";

    /// <summary>
    /// EGAR records use the same table as LOG_B2BTransacao, so a change to one name affects both.
    /// </summary>
    public const string LOG_Egar = "B2BTransacao";


    public const string LOG_B2BCrossDocking = "B2BCrossDocking";


    /// <summary>
    /// Definição dos botões acessíveis a partir do browser de Transações/Notificações
    /// </summary>
    public enum LayoutTransaccoes
    {
      /// <summary>
      /// Values are set explicitly so they stay the same if members are reordered. LinhasTrans has
      /// one field for each non-None state.
      /// </summary>
      None = 0,

      //Transações
      TransaccoesPorEnviar = 1,
      TransaccoesEnviadas = 2,
      TransaccoesIntegradas = 3,
      TransaccoesPorIntegrar = 4,
      TransaccoesErro = 5,

      //Notificações
      NotificacoesPorEnviar = 6,

      TransaccoesEnviadasSemNotificacao = 7,
      TransaccoesEnviadasErro = 8,

      //AT
      ATEnviadas = 9,
      ATErro = 10,
      ATPorEnviar = 11,
      ATNotificacoes = 12
    }

    //Nomes das colunas do browser das Transações/Notificações
    public enum B2BColumnsTrans
    {
      /// <summary>
      /// These are column positions in the transactions browser. They must follow the order in
      /// which the columns are created, and adding a column in the middle means renumbering the
      /// columns after it.
      /// </summary>
      COL_ID = 0,
      COL_DATA_TRANS = 1,
      COL_TIPO_NOTIF = 2,
      COL_MODULO = 3,
      COL_ENTIDADE = 4,
      COL_NOME_ENTIDADE = 5,
      COL_CODCOMUNICACAO = 6,
      COL_TIPO_DOC = 7,
      COL_SERIE = 8,
      COL_NUMDOC = 9,
      COL_VALOR = 10,
      COL_VALOR_INCIDENCIA = 11,
      COL_ENVIAR = 12,
      COL_DATA_ENVIO = 13,
      COL_DESCR_DOC = 14,
      COL_DATA_INT = 15,
      COL_INTEGRAR = 16,
      COL_IGNORAR = 17,
      COL_NOTAS_TRANS = 18,
      COL_TIPO_TRANS = 19,
      COL_DESCRICAODOC = 20,
      COL_STATUS_TRANS = 21,
      COL_HORA_ENVIO = 22,
      COL_MODULO_ID = 23,
      COL_TIPO_DOC_B2B = 24,
      COL_IDFORMATO = 25,
      COL_TIPO_ENTIDADE = 26,
      COL_FILIAL = 27,
      COL_REENVIAR = 28,
      COL_DATA_NOTIF = 29,
      COL_ID_NOTIF = 30,
      COL_STATUS_NOTIF = 31,
      COL_NOTAS_NOTIF = 32
    }

    public enum B2BColumnsNotif
    {
      /// <summary>
      /// This is a separate index set for the notifications grid. Its values start again at zero
      /// and do not line up with B2BColumnsTrans.
      /// </summary>
      COL_DATA_NOTIF = 0,
      COL_ESTADO_NOTIF = 1,
      COL_NOTAS_NOTIF = 2,
      COL_STATUS_NOTIF = 3,
      COL_TIPO_NOTIF = 4
    }

    //Tipos de Documentos - UBL

    public const string B2B_DOC_TYPE_INVOICE = "380";
    public const string B2B_DOC_TYPE_CREDIT_NOTE = "381";
    public const string B2B_DOC_TYPE_DEBIT_NOTE = "383";
    public const string B2B_DOC_TYPE_DEBIT_NOTE_TRADE = "384";
    public const string B2B_DOC_TYPE_REMITTANCE_ADVICE = "385";
    public const string B2B_DOC_TYPE_DOCMEMO_CREDIT = "386";
    public const string B2B_DOC_TYPE_DOCMEMO_DEBIT = "387";
    public const string B2B_DOC_TYPE_REQUEST_FOR_QUOTATION = "400";
    public const string B2B_DOC_TYPE_QUOTATION = "401";
    public const string B2B_DOC_TYPE_ORDER = "402";
    public const string B2B_DOC_TYPE_DESADV = "403";
    public const string B2B_DOC_TYPE_ADVANCE_SHIPMENT_NOTICE = "404";
    public const string B2B_DOC_TYPE_GOODS_RECEIPT = "405";
    public const string B2B_DOC_TYPE_CHANGE_ORDER = "406";
    public const string B2B_DOC_TYPE_ORDERREQUEST = "407";
    public const string B2B_DOC_TYPE_DESPATCH_INSTRUCTION = "450";
    public const string B2B_DOC_TYPE_DESPATCH_INSTRUCTION_REPORT = "451";
    public const string B2B_DOC_TYPE_INVENTORY_REPORT = "452";
    public const string B2B_DOC_TYPE_PRODUCT_CATALOGUE = "601";
    public const string B2B_DOC_TYPE_SALES_REPORT = "701";

    //Schemas das mensagens
    public const string XSD_EMESSAGE = "EMessage.xsd";
    public const string XSD_MESSAGESTATUS = "MessageStatus.xsd";
    public const string XSD_YETELECTRONICPAYMENTSTATUS = "YETElectronicPaymentsStatus.xsd";



    //Para os documentos
    public struct DadosDocumentoB2B
    {
      public string Xsd;
      public string XsdNotificacao;
      public bool ValidaIVA;
      public bool NotificaRecepcao;
      public bool NotificaIntegracao;
      /// <summary>
      /// Indica que nos documentos UBL vai ser atribuido o método de UBLDocument que vai tratar de forma diferente as situações de Naturezas que não sejam M ou P
      /// </summary>
      public bool TrataDifInc;
      /// <summary>
      /// A default struct leaves both string fields null. This factory sets them to empty so
      /// callers can use them without a null check. The bool flags stay false.
      /// </summary>
      public static DadosDocumentoB2B CreateInstance()
      {
        DadosDocumentoB2B tmp = new DadosDocumentoB2B();
        tmp.Xsd = string.Empty;
        tmp.XsdNotificacao = string.Empty;
        return tmp;
      }
    }

    /// <summary>
    /// Estrutura para a forma como vai vir o ficheiro de transação do eTransactions
    /// </summary>
    public struct LinhasTrans
    {
      /// <summary>
      /// Each field holds the transaction type used for one browser state of LayoutTransaccoes.
      /// </summary>
      public int PorEnviar;   //Tipo de transação ao enviar
      public int Enviadas;    //Tipo de transação após ser enviado
      public int Integradas;  //Tipo de transação após integrar resposta da empresa cliente
      public int PorIntegrar; //Tipo de transação, ao integrar resposta da empresa cliente, mas necessita de confirmação
      public int ERRO;        //Tipo de transação que não foi possível comunicar e foi Abortada
      public int NotificacoesPorEnviar;
      public int TransEnviadasSemNotificacao;
      public int TransEnviadasErro;
      public int ATEnviadas;
      public int ATErro;
      public int ATPorEnviar;
    }

    // códigos do eventos em modo de comunicação com o eTransactions em PT
    public const string ETRANSACTIONS_EVENTO_PUBLICO_MOSTRACONVITE = "EvtETransactionsMostraConvite";
    public const string ETRANSACTIONS_EVENTO_PUBLICO_MOSTRACONVITEEMAIL = "EvtETransactionsMostraConviteEmail";
    public const string ETRANSACTIONS_EVENTO_PUBLICO_MOSTRADETALHESCONVITE = "EvtETransactionsMostraDetalhesConvite";
    public const string ETRANSACTIONS_EVENTO_PUBLICO_FECHAPAINEL = "EvtETransactionsFechaPainel";

    public const string ETRANSACTIONS_EVENTO_VERIFICAEMISSAODOCUMENTOS = "EvtETransactionsVerificaEmissaoDocumentos";

    //TTE
    //PT
    public const string TTE_EVENTO_PUBLICO_MOSTRAASSOCIAARTIGOS = "EvtTTEMostraAssociaArtigos";
    public const string TTE_EVENTO_PUBLICO_ARTIGOSFORNECEDOR = "EvtTTEMostraArtigosFornecedor";


    // códigos do eventos em modo de comunicação com o eTransactions na Cloud
    public const string ETRANSACTIONS_EVENTO_EFETUALOGINCLOUD = "EvtETransactionsEfetuaLoginCloud";

    //paineis configuração do TTE
    public const string TTE_EVENTO_PUBLICO_ADM_PARAM_CONFIRMAR = "EvtTTEAdmParametrosConfirmar";
    public const string TTE_EVENTO_PUBLICO_ADM_PARAM_CANCELAR = "EvtTTEAdmParametrosCancelar";

    /// <summary>
    /// Communication channel codes. A stored code must match one of these values exactly.
    /// </summary>
    public const string COD_COMUNICACAO_ETRANSACTIONS = "eTrans";

    public const string COD_COMUNICACAO_FACE = "FACE";

    public const string COD_COMUNICACAO_SII = "SII";

    //Espaço Fiscal da FCA
    internal enum EnumEspacoFiscal : int
    {
      /// <summary>
      /// The numeric values are the codes of the documented fiscal categories, so the explicit
      /// numbers must be kept.
      /// </summary>
      NacionalNormal = 0,           //--NACIONAL(NORMAL)--
      NacionalIsento = 1,           //-- NACIONAL(ISENTO)--
      Intracomunitario = 2,         //-- INTRACOMUNITÁRIO--
      Externo = 3,                  //-- EXTERNO--
    }

    // TipoEntidadeFacturação da FCA
    internal enum tpTipoEntidadeFacturacao : int
    {
      tpComercial = 0,              //0 - (Adquirente: comercial)
      tpFacturacao = 1              //1 - (Adquirente: de facturação)
    }

    // Regime Fiscal da FCA
    internal enum EnumRegimeFiscal : int
    {
      NacionalNormal = 0,           //0 - (Nacional (normal))
      NacionalIvaIncluido = 1,      //1 - (Nacional (IVA incluído))
      NacionalIsentoIva = 2,        //2 - (Nacional (isento de IVA))
      Intracomunitario = 3,         //3 - (Intracomunitário)
      Externo = 4,                  //4 - (Externo)
      MercadoExternoTaxFree = 5     //5 - (Mercado Externo(Tax Free))
    }

    internal enum GCPTipoDocumento : int
    {
      GCPDocPedidoCotacao = 0,      //0 - (Pedido de Cotação)
      GCPDocCotacao = 1,            //1 - (Cotação)
      GCPdocEncomenda = 2,          //2 - (Encomenda)
      gcpdocStk_Transporte = 3,     //3 - (Transporte)
      GCPdocfinanceiro = 4          //4 - (DocumentoVenda ou DocumentoVendaLinha associada ao contrato)
    }

    //UserExits das Transações Electrónicas (Lista) - Só as que estão ligadas ao lado do TTE!!!

    //Métodos disponíveis no UserExit das transações electrónicas
    internal enum EnumMetodosUserExit : int
    {
      //Métodos existentes
      Actualiza = 1,          //Após Atualizar uma Transação
      AssociaTransacao = 2,   //No método AssociarTransacao do TTE
      Edita = 3,              //Quando a aplicação edita alguns campos da transação quando passa por várias estados
      EnviaNotificação = 4,   //Antes do Motor comportamental enviar notificação
      EnviaTransacao = 5,     //Antes do Motor comportamental enviar transação (impedir de Enviar)
      Existe = 6,             //Após Verificar se existe uma transação
      IntegraTransacao = 7,   //No método IntegrarTransacao, antes de integrar documento na aplicação
      RegistaTransacao = 8,   //No método RegistarTransacao do TTE
      Remove = 9,             //Antes de Remover uma transação

      ValidaActualizacao = 10, //Antes de Actualizar uma transação (regras de negócio antes de actualizar algum campo)
      ValidaRegistaTransacao = 11, //Para passar o eTransacTrans para o ficheiro de anexo da transação, para depois poder ser usado

      RecebeMensagens = 12, //Após receber mensagens

      #region Mais Novos
      /// <summary>
      /// Later methods continue the sequence from 13 onward. New entries should take the next free
      /// number.
      /// </summary>
      AntesActualizarDocumentoVenda = 13,
      AntesActualizarDocumentoCompra = 14,
      /// <summary>
      /// This is a separate method from RecebeMensagens (12), not a duplicate of it.
      /// </summary>
      RecebeMensagem = 15,
      ValidaRemocao = 16,
      #endregion

    }

    internal enum EnumTipoIEC : int
    {
      ImpostoAlcool = 0,
      ContribuicaoSacos = 1,
      ImpostoBebinasNaoAlcoolicas = 2
    }

    internal enum EnumRegimesIva : int
    {
      Normal = 0,                     //0 - (Normal)
      ReverseCharge = 1,              //1 - (Reverse Charge)
      OperacoesImobiliarias = 2,      //2 - (Operações Imobiliárias)
      ActosIsolados = 3,              //3 - (Actos Isolados)
      OutrosRegimes = 4,              //4 - (Outros Regimes)
      Isento = 5,                     //5 - (Isento)
      TaxFree = 6,                    // 6 - (Tax Free)
      Intracomunitario = 7            // 7 - (Intracomunitário)
    }

    internal enum EnumMetodosFACeUserExitDisponiveis : int
    {
      /// <summary>
      /// This enum has only one method, so its numbering starts again at 1, as in the other user
      /// exit enums.
      /// </summary>
      ConstroiFacturaE = 1        //No método FACeConstroiFacturaE
    }

    //Métodos do UserExit dos pagamentos eletrónicos
    internal enum EnumMetodosEPaymentsUserExit : int
    {
      GeraReferencia = 1,        //No método Gera Referência
      LiquidaDocumento = 2,      //No método Liquida Documento
      RecebeMensagem = 3         //No método Recebe Mensagem         
    }

    //Métodos do UserExit do SII
    internal enum EnumMetodosSIIUserExit : int
    {
      AntesEnviar = 1,        //No método antes de Enviar
      RegistarTransacao = 2  //No método Registar Transação
    }

    //Lista dos Envs disponíveis para o ambiente eTransactions Cloud
    public const string PROD_ENV = "PROD";
    public const string STAF_ENV = "STAG";
    public const string DEV_ENV = "DEV";


    //Lista das URLs para efetuar login no eTransactions Cloud
    public const string C_SERVICEURL_CS = "https://cs.lithium.primaverabss.com/";
    public const string C_SERVICEURL_CS_STG = "https://st-cs.lithium.primaverabss.com/";
    public const string C_SERVICEURL_CS_DV = "https://dv-cs.lithium.primaverabss.com";

    //Lista das URLs para comunicar com o serviço do taxpt
    public const string C_SERVICEURL_TAXPT = "https://dv-taxpt.lithium.primaverabss.com";
    public const string C_SERVICEURL_TAXPT_STG = "https://st-taxpt.lithium.primaverabss.com";
    public const string C_SERVICEURL_TAXPT_DV = "https://taxpt.lithium.primaverabss.com";


    //Campos do ficheiro de configuração na Cloud

    //Campos de Request
    public const string INI_SECTION = "ATRequest";
    public const string INI_TESTURL = "TestURL";
    public const string INI_LEGACY = "LegacyProviderActive";
    public const string INI_SERVERSTG = "CertificatesServer";
    public const int HelpTopicIdSII = 38171;
    public const int HelpTopicIdFace = 38182;
    public const int HelpTopicIdTTE = 33285;
    //Folder e Subfolder que se encontram na pasta HelpFiles para não haver acentos para ser indexado
    public const string PASTA_CERTIFICADOS = "Certificados";
    public const string PASTA_TTE = "TTE";

  }
}
