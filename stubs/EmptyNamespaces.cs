// Stand-in for namespaces that src imports but uses nothing from (UnityEngine.Assertions, UnityEngine.Scripting,
// UnityEngine.TextCore.Text, UnityEngine.InputSystem, DamageNumbersPro, JetBrains.Annotations).
// A namespace exists in a referenced assembly only through a type, so each holds one internal anchor.
namespace UnityEngine.Assertions { internal static class NamespaceAnchor { } }
namespace UnityEngine.Scripting { internal static class NamespaceAnchor { } }
namespace UnityEngine.TextCore.Text { internal static class NamespaceAnchor { } }
namespace UnityEngine.InputSystem { internal static class NamespaceAnchor { } }
namespace DamageNumbersPro { internal static class NamespaceAnchor { } }
namespace JetBrains.Annotations { internal static class NamespaceAnchor { } }
