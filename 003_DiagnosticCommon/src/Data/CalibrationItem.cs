namespace Diagnostic.Common.Data
{
}
