/*
 * Attribute sort orders; NO_SORT, the last member, is 6.
 */
namespace Diagnostic.Common.Constants
{
	public enum AttributeSortOrder
	{
		CSV_FILE_ORDER,
		ATTRIBUTE_NAME_ALPHABETIC,
		CLASS_INSTANCE_ATTRIBUTE_NUMERIC,
		ACCESS_LEVEL,
		PICK_LIST,
		TAG,
		NO_SORT
	}
}
