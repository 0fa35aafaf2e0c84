// The other parts name these namespaces in using lines only. A namespace exists in an assembly
// only through a type, so each holds one empty internal class.
namespace Dormenia.Common.Services { internal static class NamespaceHolder { } }
namespace Dormenia.Common.IServices { internal static class NamespaceHolder { } }
namespace Dormenia.Common.DataObjects { internal static class NamespaceHolder { } }
namespace Dormenia.Common.Entities.AssetSynchronization { internal static class NamespaceHolder { } }
