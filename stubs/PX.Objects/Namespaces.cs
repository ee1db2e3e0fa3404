// Stand-in for the ERP host: anchors for application namespaces the add-on imports but takes no type from.
namespace PX.Objects { public static class PXObjectsNamespaceAnchor { } }
namespace PX.Objects.AP { public static class PXObjectsAPNamespaceAnchor { } }
namespace PX.Objects.AP.Standalone { public static class PXObjectsAPStandaloneNamespaceAnchor { } }
namespace PX.Objects.AR { public static class PXObjectsARNamespaceAnchor { } }
namespace PX.Objects.BQLConstants { public static class PXObjectsBQLConstantsNamespaceAnchor { } }
namespace PX.Objects.CA { public static class PXObjectsCANamespaceAnchor { } }
namespace PX.Objects.CM.Extensions { public static class PXObjectsCMExtensionsNamespaceAnchor { } }
namespace PX.Objects.CN.Builder.Constants.UX { public static class PXObjectsCNUXNamespaceAnchor { } }
namespace PX.Objects.Common.Abstractions { public static class PXObjectsCommonAbstractionsNamespaceAnchor { } }
namespace PX.Objects.GL.Descriptor { public static class PXObjectsGLDescriptorNamespaceAnchor { } }
namespace PX.Objects.GL.Overrides.GL { public static class PXObjectsGLOverridesNamespaceAnchor { } }
namespace PX.Objects.GL.Reclassification.UI { public static class PXObjectsGLReclassificationUINamespaceAnchor { } }
