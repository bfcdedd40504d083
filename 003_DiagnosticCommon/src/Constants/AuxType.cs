/*
 * Auxiliary direction: Input is 0, Output is 1.
 */
namespace Diagnostic.Common.Constants
{
	public enum AuxType
	{
		Input = 0,
		Output
	}
}
