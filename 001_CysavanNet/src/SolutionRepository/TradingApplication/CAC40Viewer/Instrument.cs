namespace Cysavan.Net.SolutionRepository.TradingApplication.CAC40Viewer
{
	/// <summary>
	/// A quoted instrument, shown by its name in a Feeder's InstrumentName field.
	/// </summary>
	public class Instrument
	{
		private readonly string name;

		public Instrument(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}
}
