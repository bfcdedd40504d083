/*
 * Exposes the Prism container registry and provider as static fields, null until assigned.
 */
using Prism.Ioc;
using System.Diagnostics.CodeAnalysis;

namespace DiagnosticGui
{
    [ExcludeFromCodeCoverage]
    public static class ContainerWrapper
    {
        public static IContainerRegistry? ContainerRegistry;

        public static IContainerProvider? Container;
    }
}
