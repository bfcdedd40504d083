/*
 * Archive choices when reloading, each with a Display name for users; ALL is 0 and therefore the
 * default.
 */
using System.ComponentModel.DataAnnotations;

namespace Diagnostic.Common.Constants
{
    public enum ReloadArchiveSelection
    {
        [Display(Name = "Archive All")]
        ALL,

        [Display(Name = "Reloaded Only")]
        RELOADED_ONLY,

        [Display(Name = "No Archive")]
        NONE,
    }
}
