/*
 * Command-line commands; UNKNOWN is 0, the rest 1 to 5.
 */
namespace Diagnostic.Common.Constants
{
	public enum CommandLineCommand
	{
		UNKNOWN = 0,
		export_all,
		export_cal,
		import_cal_export_cal,
		import_cal_recalc_table_export_cal,
		import_cal_recalc_factor_table_export_cal
	}
}
