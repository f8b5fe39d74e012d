namespace ERP_PrinterCommom.Enums;

/**
 * Tabela de Formas de Pagamento
Código do Meio de Pagamento	Descrição do Meio de Pagamento
01	Dinheiro
02	Cheque
03	Cartão de Crédito
04	Cartão de Débito
05	Crédito Loja
10	Vale Alimentação
11	Vale Refeição
12	Vale Presente
13	Vale Combustível
14	Duplicata Mercantil
15	Boleto Bancário
16	Depósito Bancário
17	PIX
18	Transferência bancária, Carteira Digital
19	Programa de fidelidade, Cashback, Crédito Virtual
90	Sem pagamento
99	Outros
 */
public static class PaymentType
{
    /// <summary>
    /// Codes are two-digit strings that follow the table above, so the leading zero is part of the
    /// value: "01", not "1".
    /// </summary>
    public const string DINHEIRO = "01";
    public const string CHEQUE = "02";
    public const string CARTAO_CREDITO = "03";
    public const string CARTAO_DEBITO = "04";
    public const string CREDITO_LOJA = "05";
    public const string VALE_ALIMENTACAO = "10";
    public const string VALE_REFEICAO = "11";
    public const string VALE_PRESENTE = "12";
    public const string VALE_COMBUSTIVEL = "13";
    public const string DUPLICATA_MERCANTIL = "14";
    public const string BOLETO_BANCARIO = "15";
    public const string DEPOSITO_BANCARIO = "16";
    public const string PIX = "17";
    public const string TRANSFERENCIA_BANCARIA_CARTEIRA_DIGITAL = "18";
    public const string PROGRAMA_FIDELIDADE_CASHBACK_CREDITO_VIRTUAL = "19";
    public const string SEM_PAGAMENTO = "90";
    public const string OUTROS = "99";
}
