/*
 * Create, Update and Delete as 0, 1 and 2; no Read member.
 */
namespace Diagnostic.Common.Constants
{
	public enum Crud
	{
		Create = 0,
		Update,
		Delete
	}
}
