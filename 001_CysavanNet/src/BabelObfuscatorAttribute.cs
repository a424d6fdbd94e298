using System;

/// <summary>
/// Indicates whether since its build the assembly have been processed by Babel Obfuscator, a .NET assemblies obfuscator.
/// It also identifies the Babel version used to obfuscate the assembly.
/// </summary>
/// <remarks>The attribute cannot be used to detect whether the current version Obfuscator have been altered.
/// <para>
/// If the attribute is absent, the assembly have not been obfuscated. 
/// If the <see cref="Version"/> constant value matches the expected one, the assembly have been processed by the expected version.
/// </para></remarks>
/// <example><para>How to check at run-time if the attribute is present<code>
/// bool IsObfuscated(Assembly asm)
/// { object[] attrs = asm.GetCustomAttributes(typeof(BabelObfuscatorAttribute), false);
/// return attrs.Length > 0; // attrs[0] == AttributeInstance
/// }
/// </code></para></example>
public sealed class BabelObfuscatorAttribute : Attribute
{
	public const string Version = "2.0.0.1";

	/// <summary>
	/// Emits the obfuscated object version.
	/// </summary>
	public BabelObfuscatorAttribute()
		: base()
	{
	}
}
