namespace Cysavan.Net.SolutionRepository.TradingApplication.CAC40Viewer
{
	/// <summary>
	/// The market an instrument is quoted on, shown by its name in a Feeder's MarketName field.
	/// </summary>
	public class Market
	{
		private readonly string name;

		public Market(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}
}
