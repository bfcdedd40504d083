/*
 * Group selection modes: ALL 0, SELECTED_BY_CONTROL 1, SELECTED_BY_TAG 2.
 */
namespace Diagnostic.Common.Constants
{
	public enum AttributeGroupSelection
	{
		ALL,
		SELECTED_BY_CONTROL,
		SELECTED_BY_TAG
	}
}
