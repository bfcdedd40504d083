/*
 * Command-line states, PENDING at 0 through SKIPPED at 4.
 */
namespace Diagnostic.Common.Constants
{
	public enum CommandLineStateStatus
	{
		PENDING,
		PROCESSING,
		VALID,
		ERROR,
		SKIPPED
	}
}
