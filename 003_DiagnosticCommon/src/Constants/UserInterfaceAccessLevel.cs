/*
 * User interface access levels, numbered from USER 0 up to FACTORY 3.
 */
namespace Diagnostic.Common.Constants
{
    public enum UserInterfaceAccessLevel
    {
        USER,
        TECH,
        ADMIN,
        FACTORY
    }
}
