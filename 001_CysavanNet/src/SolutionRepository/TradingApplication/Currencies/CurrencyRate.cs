using System;

namespace Cysavan.Net.SolutionRepository.TradingApplication.Currencies
{
    /// <summary>
    /// The rates of one main currency against every currency, one row of the cross-rate matrix.
    /// </summary>
    public class CurrencyRate
    {
        private readonly CurrencyType mainCurrency;
        private readonly RateItem[] items;

        public CurrencyRate(CurrencyType mainCurrency)
        {
            this.mainCurrency = mainCurrency;
            Array currencies = Enum.GetValues(typeof(CurrencyType));
            items = new RateItem[currencies.Length];
            foreach (CurrencyType c in currencies)
            {
                items[(int) c] = new RateItem(this, c);
            }
        }

        /// <summary>
        /// Raised each time a rate is set; the args carry the currency whose rate was set.
        /// </summary>
        public event EventHandler<RateChangedEventArgs> RateChanged;

        public CurrencyType MainCurrency
        {
            get { return mainCurrency; }
        }

        /// <summary>
        /// Gets the rate of the main currency against <paramref name="currency"/>.
        /// </summary>
        public RateItem this[CurrencyType currency]
        {
            get { return items[(int) currency]; }
        }

        /// <summary>
        /// One rate, MainCurrency/Currency.
        /// </summary>
        public class RateItem
        {
            private readonly CurrencyRate owner;
            private readonly CurrencyType currency;
            private double rate;
            private double prevRate;

            internal RateItem(CurrencyRate owner, CurrencyType currency)
            {
                this.owner = owner;
                this.currency = currency;
            }

            public double Rate
            {
                get { return rate; }
                set
                {
                    prevRate = rate;
                    rate = value;
                    if (owner.RateChanged != null)
                    {
                        owner.RateChanged(owner, new RateChangedEventArgs(currency));
                    }
                }
            }

            /// <summary>
            /// The rate before the last change.
            /// </summary>
            public double PrevRate
            {
                get { return prevRate; }
            }
        }
    }

    public class RateChangedEventArgs : EventArgs
    {
        private readonly CurrencyType currency;

        public RateChangedEventArgs(CurrencyType currency)
        {
            this.currency = currency;
        }

        public CurrencyType Currency
        {
            get { return currency; }
        }
    }
}
