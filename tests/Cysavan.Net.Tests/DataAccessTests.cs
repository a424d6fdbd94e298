using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;
using Xunit;

namespace Cysavan.Net.Tests
{
	public class Quote : INotifyPropertyChanged
	{
		private double bid;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name { get; set; }

		[Field("B")]
		[DoubleFormat(3)]
		public double Bid
		{
			get { return bid; }
			set
			{
				bid = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("B"));
			}
		}

		[Format("0.##", "", " %")]
		public double Change { get; set; }

		public DateTime Time { get; set; }
	}

	public class Position
	{
		public string Account { get; set; }

		[CompositeField]
		public Quote Quote { get; set; }
	}

	public class DataAccessTests
	{
		[Fact]
		public void DataObjectAccessorGivesFieldsByIdAndIndexAndRaisesFieldChanged()
		{
			Quote quote = new Quote { Name = "ACA" };
			IDataAccessor accessor = DataHelper.SelectAccessor(quote);
			Assert.IsType<DataObjectAccessor>(accessor);
			Assert.Equal("ACA", accessor["Name"].Value);
			Assert.Null(accessor["Bid"]);
			IDataField bid = accessor["B"];
			Assert.Equal("B", accessor[bid.Index].Id);

			IDataField changed = null;
			accessor.FieldChanged += (sender, e) => changed = e.Field;
			quote.Bid = 1.5;
			Assert.Equal("B", changed.Id);
			Assert.Equal(1.5, changed.Value);

			bid.Value = 2.0;
			Assert.Equal(2.0, quote.Bid);
		}

		[Fact]
		public void CompositeObjectAccessorExposesTheFieldsOfItsCompositeProperty()
		{
			Position position = new Position { Account = "A1", Quote = new Quote { Name = "ACA" } };
			IDataAccessor accessor = DataHelper.SelectAccessor(position);
			Assert.IsType<CompositeObjectAccessor>(accessor);
			Assert.Equal("ACA", accessor["Name"].Value);
			Assert.Equal(new[] { "Account", "B", "Change", "Name", "Time" }, accessor.Select(f => f.Id).OrderBy(id => id));
			Assert.Equal(5, accessor.Count);

			IDataField changed = null;
			accessor.FieldChanged += (sender, e) => changed = e.Field;
			position.Quote.Bid = 3.0;
			Assert.Equal("B", changed.Id);
		}

		[Fact]
		public void StringFormatAppliesItsPatternToDoublesAndDates()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				IDataAccessor accessor = DataHelper.SelectAccessor(new Quote { Change = 3.14159, Time = new DateTime(2011, 5, 6, 7, 8, 9, 123) });
				Assert.Equal("3.142", new StringFormat("0.###").Format(accessor["Change"]));
				Assert.Equal("07:08:09.123", new StringFormat("HH:mm:ss.fff").Format(accessor["Time"]));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FormatAttributesBecomeTheFieldFormat()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				IDataAccessor accessor = DataHelper.SelectAccessor(new Quote { Change = 12.345 });
				Assert.Equal(3, Assert.IsType<DoubleFormat>(accessor["B"].Format).Precision);
				Assert.Null(accessor["Name"].Format);

				IDataField change = accessor["Change"];
				Assert.Equal("12.35 %", change.Format.Format(change));
				change.Format.Parse("7.5 %", change);
				Assert.Equal(7.5, change.Value);
				Assert.False(change.Format.CanParse("abc %", change));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
