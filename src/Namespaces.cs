// Files import these namespaces, though nothing of theirs lives there. A C# namespace exists only
// once a type is declared in it, so each holds one empty marker.

namespace TelteRex.Pages { internal static class NamespaceMarker { } }

namespace TelteRex.Events { internal static class NamespaceMarker { } }

namespace TelteRex.Models.States { internal static class NamespaceMarker { } }

namespace TelteRex.Models.Vehicles { internal static class NamespaceMarker { } }

namespace TelteRex.Models.Errors { internal static class NamespaceMarker { } }

namespace TelteRex.Services.Notifications { internal static class NamespaceMarker { } }

namespace TelteRex.Views.Notifications { internal static class NamespaceMarker { } }
