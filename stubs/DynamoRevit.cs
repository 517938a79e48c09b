// Stand-in for Dynamo for Revit: the current document that the host opens, and the lookup of an
// element by id that a graph runs. Not Dynamo for Revit itself.
using Autodesk.Revit.DB;
using RevitServices.Persistence;

namespace RevitServices.Persistence
{
    public class DocumentManager
    {
        public static DocumentManager Instance { get; } = new DocumentManager();

        /// <summary>The open Revit model, set by the host (the example, or a test).</summary>
        public Document CurrentDBDocument { get; set; }
    }
}

namespace Revit.Elements
{
    public static class ElementSelector
    {
        /// <summary>The element with that id in the current document, or null.</summary>
        public static object ByElementId(int elementId, bool ownedByRevit)
        {
            return DocumentManager.Instance.CurrentDBDocument.GetElement(new ElementId(elementId));
        }
    }
}
