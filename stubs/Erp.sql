-- Stand-in schema of the ERP host's company database: only the tables and columns that the plug-in's
-- code and SQL reach. The plug-in's own user fields (CDU_*) are added by its own script (src/EVTEVIO.sql).
CREATE TABLE Empresa (CodEmp NVARCHAR(15), Nome NVARCHAR(100), Morada NVARCHAR(100), CodPostal NVARCHAR(20), CodPostalLocal NVARCHAR(50), CodigoGLN NVARCHAR(13), LocalizacaoSede INT DEFAULT 0, Filial NVARCHAR(3) DEFAULT '000', LicencaDeFilial BIT DEFAULT 0, MoedaBase NVARCHAR(3) DEFAULT 'EUR', CambioMAlt FLOAT DEFAULT 1, CambioMBase FLOAT DEFAULT 1, CodigoIvaIsento NVARCHAR(2), CodigoIvaIntracom NVARCHAR(2), CodigoIvaExterno NVARCHAR(2), EnderecoMail NVARCHAR(100), ContaRecebimento NVARCHAR(15));

CREATE TABLE Clientes (Cliente NVARCHAR(12) PRIMARY KEY, Nome NVARCHAR(100), CodigoGLN NVARCHAR(13), Moeda NVARCHAR(3), Idioma NVARCHAR(5), UtilizaIdioma BIT DEFAULT 0, RubricaRecebimentos NVARCHAR(15), RegimeIva NVARCHAR(25) DEFAULT 'Normal', EspacoFiscal INT DEFAULT 0);
CREATE TABLE Fornecedores (Fornecedor NVARCHAR(12) PRIMARY KEY, Nome NVARCHAR(100), CodigoGLN NVARCHAR(13), Moeda NVARCHAR(3), Idioma NVARCHAR(5), UtilizaIdioma BIT DEFAULT 0, RubricaRecebimentos NVARCHAR(15), RegimeIva NVARCHAR(25) DEFAULT 'Normal', EspacoFiscal INT DEFAULT 0);
CREATE TABLE OutrosTerceiros (Terceiro NVARCHAR(12), TipoEntidade NVARCHAR(1), Nome NVARCHAR(100), CodigoGLN NVARCHAR(13), Moeda NVARCHAR(3), Idioma NVARCHAR(5), RubricaRecebimentos NVARCHAR(15), RegimeIva NVARCHAR(25) DEFAULT 'Normal', EspacoFiscal INT DEFAULT 0, PRIMARY KEY (Terceiro, TipoEntidade));
CREATE TABLE MoradasAlternativasClientes (Cliente NVARCHAR(12), MoradaAlternativa NVARCHAR(10), Morada NVARCHAR(100));

CREATE TABLE Artigo (Artigo NVARCHAR(48) PRIMARY KEY, Descricao NVARCHAR(100), CodBarras NVARCHAR(48), UnidadeBase NVARCHAR(5), Iva NVARCHAR(2), SujeitoEcotaxa BIT DEFAULT 0, EcoValor FLOAT DEFAULT 0, Residuo NVARCHAR(10));
CREATE TABLE ArtigoIdioma (Artigo NVARCHAR(48), Idioma NVARCHAR(5), Descricao NVARCHAR(100));
CREATE TABLE ArtigosClientes (Artigo NVARCHAR(48), Cliente NVARCHAR(12), ReferenciaCli NVARCHAR(48));
CREATE TABLE ArtigoFornecedor (Artigo NVARCHAR(48), Fornecedor NVARCHAR(12), ReferenciaFor NVARCHAR(48));
CREATE TABLE ArtigoLote (Artigo NVARCHAR(48), Lote NVARCHAR(20), Validade DATETIME);
CREATE TABLE ArtigoUnidades (Artigo NVARCHAR(48), UnidadeOrigem NVARCHAR(5), UnidadeDestino NVARCHAR(5), FactorConversao FLOAT);
CREATE TABLE Unidades (Unidade NVARCHAR(5) PRIMARY KEY, Descricao NVARCHAR(50));
CREATE TABLE UnidadesConversao (UnidadeOrigem NVARCHAR(5), UnidadeDestino NVARCHAR(5), FactorConversao FLOAT);
CREATE TABLE Iva (Iva NVARCHAR(2) PRIMARY KEY, Descricao NVARCHAR(50), Taxa FLOAT);
CREATE TABLE Residuos (Residuo NVARCHAR(10) PRIMARY KEY, Descricao NVARCHAR(50));
CREATE TABLE Series (Modulo NVARCHAR(1), TipoDoc NVARCHAR(5), Serie NVARCHAR(5), SerieDefeito BIT DEFAULT 0, IvaIncluido BIT DEFAULT 0);

CREATE TABLE DocumentosVenda (Documento NVARCHAR(5) PRIMARY KEY, Descricao NVARCHAR(50), TipoDocumento INT, PagarReceber NVARCHAR(1));
CREATE TABLE DocumentosCompra (Documento NVARCHAR(5) PRIMARY KEY, Descricao NVARCHAR(50), TipoDocumento INT, PagarReceber NVARCHAR(1));
CREATE TABLE DocumentosCCT (Documento NVARCHAR(5) PRIMARY KEY, Descricao NVARCHAR(50), TipoDocumento INT, Natureza NVARCHAR(1));
CREATE TABLE DocumentosInternos (Documento NVARCHAR(5) PRIMARY KEY, Descricao NVARCHAR(50), TipoDocumento INT, PagarReceber NVARCHAR(1));
CREATE TABLE DocumentosBancos (Movim NVARCHAR(5) PRIMARY KEY, Descricao NVARCHAR(50));
CREATE TABLE FluxosVenda (Fluxo NVARCHAR(10) PRIMARY KEY, Descricao NVARCHAR(50));

CREATE TABLE CabecDoc (Id NVARCHAR(38) PRIMARY KEY, Filial NVARCHAR(3) DEFAULT '000', TipoDoc NVARCHAR(5), Serie NVARCHAR(5), NumDoc INT, TipoEntidade NVARCHAR(1), Entidade NVARCHAR(12), Data DATETIME, DataHoraCarga DATETIME, DataHoraDescarga DATETIME, Referencia NVARCHAR(50), Requisicao NVARCHAR(50), Moeda NVARCHAR(3), Documento NVARCHAR(60), Arredondamento INT DEFAULT 2, RegimeIva NVARCHAR(25) DEFAULT 'Normal', EspacoFiscal INT DEFAULT 0);
CREATE TABLE CabecDocStatus (IdCabecDoc NVARCHAR(38) PRIMARY KEY, Anulado BIT DEFAULT 0, Estado NVARCHAR(1) DEFAULT 'P');
CREATE TABLE LinhasDoc (Id NVARCHAR(38) PRIMARY KEY, IdCabecDoc NVARCHAR(38), NumLinha INT, Artigo NVARCHAR(48), TipoLinha NVARCHAR(2) DEFAULT '10', Descricao NVARCHAR(100), Quantidade FLOAT DEFAULT 0, Unidade NVARCHAR(5), PrecUnit FLOAT DEFAULT 0, CodIva NVARCHAR(2), TaxaIva FLOAT DEFAULT 0, B2BNumLinhaOrig INT DEFAULT 0, Lote NVARCHAR(20), TotalIEC FLOAT DEFAULT 0);
CREATE TABLE LinhasDocStatus (IdLinhasDoc NVARCHAR(38) PRIMARY KEY, QuantTrans FLOAT DEFAULT 0);
CREATE TABLE CabecCompras (Id NVARCHAR(38) PRIMARY KEY, Filial NVARCHAR(3) DEFAULT '000', TipoDoc NVARCHAR(5), Serie NVARCHAR(5), NumDoc INT, TipoEntidade NVARCHAR(1), Entidade NVARCHAR(12), RefDocOrig NVARCHAR(50), NumDocExterno NVARCHAR(50));
CREATE TABLE LinhasCompras (Id NVARCHAR(38) PRIMARY KEY, IdCabecCompras NVARCHAR(38));
CREATE TABLE Pendentes (Modulo NVARCHAR(1), TipoDoc NVARCHAR(5), Serie NVARCHAR(5), NumDoc INT, NumDocInt INT, TipoEntidade NVARCHAR(1), Entidade NVARCHAR(12), NumPrestacao INT DEFAULT 1, Estado NVARCHAR(4), NumTransferencia INT DEFAULT 0, ValorTotal FLOAT);
CREATE TABLE CabecLiq (Id NVARCHAR(38) PRIMARY KEY);

CREATE TABLE TransTTEComunicacoesEntidades (Comunicacao NVARCHAR(10), TipoEntidade NVARCHAR(1), Entidade NVARCHAR(12), XMLParametros TEXT);
CREATE TABLE TransTTEEntidadesUNIntegracao (TipoEntidade NVARCHAR(1), Entidade NVARCHAR(12), Artigo NVARCHAR(48));
CREATE TABLE TransTTETransaccoes (ID NVARCHAR(38) PRIMARY KEY, B2BTipoDoc NVARCHAR(3), TipoEntidade NVARCHAR(1), Entidade NVARCHAR(12), XMLData TEXT);
CREATE TABLE TransTTENotificacoes (ID NVARCHAR(38) PRIMARY KEY, IDB2BTransaccao NVARCHAR(38), DataNotificacao DATETIME, StatusNotificacao NVARCHAR(50), TipoNotificacao INT DEFAULT 0, CodErro NVARCHAR(20), Notas NVARCHAR(255));
CREATE TABLE TransTTEFormatos (IdFormato NVARCHAR(38) PRIMARY KEY, XMLParametros TEXT);
