namespace Cysavan.Net.Internal.Licensing
{
	/// <summary>
	/// The context of a licence check. Names that mean the same context share one value.
	/// </summary>
	internal enum DebugLevel
	{
		Runtime,
		RunTime = Runtime,
		DesignTime,
		DesignMode = DesignTime,
		Debugger,
		DebuggerAttached = Debugger,
		DebugTime = Debugger,
		Verbose
	}
}
