namespace Cysavan.Net.SolutionRepository.TradingApplication.CAC40Viewer
{
	/// <summary>
	/// The trading state of a Feeder, shown in its State field; a new Feeder is Unknown.
	/// </summary>
	public enum FeederState
	{
		Unknown,
		Open,
		Closed
	}
}
