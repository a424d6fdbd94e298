using System;

namespace Cysavan.Net.Internal.Licensing
{
	/// <summary>
	/// Carries a debug-time licence and its signature key in an assembly that uses the grid.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	public sealed class NetGridDebugTimeLicenseAttribute : Attribute
	{
		private readonly string license;
		private readonly string key;

		public NetGridDebugTimeLicenseAttribute(string license, string key)
		{
			this.license = license;
			this.key = key;
		}

		public string License
		{
			get { return this.license; }
		}

		public string Key
		{
			get { return this.key; }
		}
	}
}
