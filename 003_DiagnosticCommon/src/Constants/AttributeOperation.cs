/*
 * READ is 1 and WRITE is 2; zero matches neither.
 */
using System.ComponentModel.DataAnnotations;

namespace Diagnostic.Common.Constants
{
    public enum AttributeOperation
    {
        [Display(Name = "Read")]
        READ = 1,

        [Display(Name = "Write")]
        WRITE = 2
    }
}
