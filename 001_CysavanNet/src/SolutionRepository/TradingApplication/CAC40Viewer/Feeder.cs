/*
 * Holds the live quote of one instrument on one market and raises PropertyChanged using the Field
 * ids declared as constants, so an accessor that looks up fields by property name can map each
 * change to a field. Bid and Ask changes also announce Mid. Each Last assignment records a
 * newest-first history capped at maxHistoryLength, may widen Hi or Low, and announces Change. Each
 * LastQty assignment adds the trade quantity to Volume.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;

namespace Cysavan.Net.SolutionRepository.TradingApplication.CAC40Viewer
{
	/// <remarks><para>This object may be databound to one of the data aware controls.</para></remarks>
	public class Feeder : INotifyPropertyChanged
	{
		/// <summary>
		/// Newest-first Last values, at most maxHistoryLength entries; History returns this live
		/// list, not a copy.
		/// </summary>
		private readonly List<double> history = new List<double>();
		public const int maxHistoryLength = 40;

		public const string fieldAsk = "Ask";
		public const string fieldAskQty = "AskQty";
		public const string fieldBid = "Bid";
		public const string fieldBidQty = "BidQty";
		public const string fieldMid = "Mid";
		public const string fieldClose = "Close";
		public const string fieldHi = "Hi";
		public const string fieldHistory = "History";
		public const string fieldInstrument = "InstrumentName";
		public const string fieldLast = "Last";
		public const string fieldLastQty = "LastQty";
		public const string fieldLow = "Low";
		public const string fieldMarket = "MarketName";
		public const string fieldOpen = "Open";
		public const string fieldVolume = "Volume";
		public const string fieldTurnover = "Turnover";
		public const string fieldChange = "Change";
		public const string fieldState = "State";

		private double ask;
		private long askQty;
		private double bid;
		private long bidQty;
		private double close;
		private double hi;
		private readonly Instrument instrument;
		private double last;
		private long lastQty;
		private double low;
		private readonly Market market;
		private double open;
		private double volume;
		/// <summary>
		/// The value before the latest Bid assignment; it is updated even when the value repeats,
		/// so PrevBid can equal Bid.
		/// </summary>
		private double prevBid;
		private double prevAsk;
		private double prevLast;
		private FeederState state;

		public Feeder(Instrument instrument, Market market, double last, long lastQty, double volume,
			double close, double open, double hi, double low)
		{
			this.instrument = instrument;
			this.market = market;
			this.last = last;
			this.volume = volume;
			this.lastQty = lastQty;
			this.close = close;
			this.open = open;
			this.hi = hi;
			this.low = low;
		}

		[Field(fieldInstrument)]
		public string InstrumentName
		{
			// Null when no instrument was given.
			get { return instrument == null ? null : instrument.Name; }
		}

		[Field(fieldState)]
		public FeederState State
		{
			get { return state; }
			set
			{
				if (state != value)
				{
					state = value;
					Notify(fieldState);
				}
			}
		}

		[Field(fieldMarket)]
		public string MarketName
		{
			get { return market == null ? null : market.Name; }
		}

		public Market Market
		{
			get { return market; }
		}

		public Instrument Instrument
		{
			get { return instrument; }
		}

		[Field(fieldMid)]
		public double Mid
		{
			// Example: bid 10 and ask 10.2 give 10.1; Mid is 0 until either side is set.
			get { return (bid + ask)/2; }
		}

		[Field(fieldBid)]
		[DoubleFormat(3)]
		public double Bid
		{
			get { return bid; }
			set
			{
				// PrevBid is taken before the equality check, so repeated values still overwrite
				// it.
				prevBid = bid;
				if (bid == value)
					return;
				bid = value;
				Notify(fieldBid);
				Notify(fieldMid);
			}
		}

		[Field(fieldChange)]
		[Format("0.##", "", " %")]
		public double Change
		{
			// Percent move from Open, or 0 when Open is not positive. Example: open 50, last 51
			// gives 2.
			get { return !(open > 0) ? 0 : 100*((last - open)/open); }
		}

		[Field(fieldAsk)]
		[DoubleFormat(3)]
		public double Ask
		{
			get { return ask; }
			set
			{
				prevAsk = ask;
				if (ask == value)
					return;
				ask = value;
				Notify(fieldAsk);
				Notify(fieldMid);
			}
		}

		[Field(fieldBidQty)]
		public long BidQty
		{
			get { return bidQty; }
			set
			{
				if (bidQty == value)
					return;
				bidQty = value;
				Notify(fieldBidQty);
			}
		}

		[Field(fieldAskQty)]
		public long AskQty
		{
			get { return askQty; }
			set
			{
				if (askQty == value)
					return;
				askQty = value;
				Notify(fieldAskQty);
			}
		}

		[Field(fieldLast)]
		[DoubleFormat(3)]
		public double Last
		{
			get { return last; }
			set
			{
				prevLast = last;

				// Every assignment is recorded and History is announced, even for an unchanged
				// value. On the 41st entry, the oldest entry at index 40 is dropped.
				history.Insert(0, value);
				if (history.Count > maxHistoryLength)
					history.RemoveAt(maxHistoryLength);
				Notify(fieldHistory);

				if (last != value)
				{
					last = value;
					Notify(fieldLast);
					Notify(fieldChange);
				}

				// Hi and Low start from the constructor values and only widen.
				if (last > hi)
				{
					hi = last;
					Notify(fieldHi);
				}

				if (last < low)
				{
					low = last;
					Notify(fieldLow);
				}
			}
		}

		[Field(fieldLastQty)]
		public long LastQty
		{
			get { return lastQty; }
			set
			{
				// Added before the equality check, so repeated equal trades still count. Example:
				// volume 1000 and two trades of 50 give 1100, while LastQty is announced once.
				Volume += value;

				if (lastQty == value)
					return;
				lastQty = value;
				Notify(fieldLastQty);
			}
		}

		[Field(fieldClose)]
		public double Close
		{
			get { return close; }
			// Close, Open, Hi and Low setters raise nothing; changing Open does not announce
			// Change either.
			set { close = value; }
		}

		[Field(fieldOpen)]
		public double Open
		{
			get { return open; }
			set { open = value; }
		}

		[Field(fieldHi)]
		[DoubleFormat(3)]
		public double Hi
		{
			get { return hi; }
			set { hi = value; }
		}

		/// <summary>
		/// The literal matches fieldLow, which is the id that Last's Notify uses.
		/// </summary>
		[Field("Low")]
		[DoubleFormat(3)]
		public double Low
		{
			get { return low; }
			set { low = value; }
		}

		/// <summary>
		/// The literal matches fieldVolume, which is the id that the setter announces.
		/// </summary>
		[Field("Volume")]
		[DoubleFormat(ShortForm = true, Precision = 2)]
		public double Volume
		{
			get { return volume; }
			set
			{
				if (volume == value)
					return;
				volume = value;
				Notify(fieldVolume);
			}
		}

		[Field(fieldHistory)]
		public IList<double> History
		{
			get { return history; }
		}

		public double PrevBid
		{
			get { return prevBid; }
		}

		public double PrevAsk
		{
			get { return prevAsk; }
		}

		public double PrevLast
		{
			get { return prevLast; }
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		/// <summary>
		/// The id used is the property name, so lookups by PropertyChangedEventArgs.PropertyName
		/// find the matching Field.
		/// </summary>
		private void Notify(string fieldId)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(fieldId));
		}
	}
}
