/*
 * Attribute value types numbered from DATA_TYPE_UINT8 at 0 to DATA_TYPE_TBD at 12. Each member
 * carries a DataAnnotations Display name, such as Float32 for DATA_TYPE_F32, which differs from
 * the member name and is read through DisplayAttribute.
 */
using System.ComponentModel.DataAnnotations;

namespace Diagnostic.Common.Constants
{
	public enum AttributeDataType
	{
		[Display(Name = "Uint8")]
		DATA_TYPE_UINT8,
		
		[Display(Name = "Uint16")]
		DATA_TYPE_UINT16,
		
		[Display(Name = "Uint32")]
		DATA_TYPE_UINT32,
		
		[Display(Name = "Uint64")]
		DATA_TYPE_UINT64,
		
		[Display(Name = "Int8")]
		DATA_TYPE_INT8,
		
		[Display(Name = "Int16")]
		DATA_TYPE_INT16,
		
		[Display(Name = "Int32")]
		DATA_TYPE_INT32,
		
		[Display(Name = "Int64")]
		DATA_TYPE_INT64,
		
		[Display(Name = "Float32")]
		DATA_TYPE_F32,

		[Display(Name = "Float64")]
		DATA_TYPE_F64,

		[Display(Name = "ByteArray")]
		DATA_TYPE_BYTEARRAY,
		
		[Display(Name = "String")]
		DATA_TYPE_STRING,
		
		[Display(Name = "TBD")]
		DATA_TYPE_TBD
	}
}
