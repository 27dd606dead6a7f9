// Stand-in for the Welririx framework, which is not available: namespaces the project imports.
// These three namespaces are imported by the src but no type is used from them.
// An empty `namespace X { }` in this (referenced) assembly does NOT satisfy `using X;` in the src
// project (CS0234): a namespace exists in metadata only through the types it contains.
// One non-public type per namespace is enough.
namespace Welririx.Resources { internal static class NamespacePlaceholder { } }        // BindEditorApplet.cs
namespace Welririx.UI.Web.Resources { internal static class NamespacePlaceholder { } } // CollectionEditor.aspx.cs, PageEditorBase.cs, PageEditorApplet.cs
namespace Welririx.Core.Logger { internal static class NamespacePlaceholder { } }     // PageEditorApplet.cs
