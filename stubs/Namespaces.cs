// Host namespaces that the module imports but takes nothing from; each needs a type to exist.
namespace Brimeto.TCC2.Api { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Resources.Strings { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Resources.Utility { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Framework.Database { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Framework.TestInterfaces { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Driver.GPS { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Testing.API { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Data { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Data.Events { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Localization { internal static class NamespaceMarker { } }
