namespace RenneBex
{
/// <summary> Resource Finder </summary>
[RenneBex.DoNotObfuscate]
internal class Resfinder {	}
}
