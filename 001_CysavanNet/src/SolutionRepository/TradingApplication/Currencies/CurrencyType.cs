namespace Cysavan.Net.SolutionRepository.TradingApplication.Currencies
{
    /// <summary>
    /// The currencies of the cross-rate matrix. CurrencyViewer and CurrencyRow rely on the values
    /// running from 0 to 15 in this order, which is also the order of the grid's rows.
    /// </summary>
    public enum CurrencyType
    {
        USD,
        CAD,
        EUR,
        GBP,
        JPY,
        AUD,
        ZAR,
        SEK,
        CHF,
        DKK,
        HKD,
        INR,
        ILS,
        ISK,
        RUB,
        MAD
    }
}
