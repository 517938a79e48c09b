using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using RevitServices.Persistence;
using System.Linq;

namespace QuasarIINodeModelFunctions
{
    /// <summary>
    /// Functions that the dropdown nodes' output calls when the graph runs, resolving the chosen
    /// item in the current document.
    /// </summary>
    public static class RvtModelFunctions
    {
        /// <summary>
        /// The user workset of that name (the first one found where names repeat), or null where
        /// none has it.
        /// </summary>
        public static Workset GetWorksetByName(string name)
        {
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            return new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).ToWorksets()
                .FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// The linked Document of the RevitLinkInstance with that element id.
        /// </summary>
        public static Document GetLinkDocumentById(int id)
        {
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            var linkInstance = doc.GetElement(new ElementId(id)) as RevitLinkInstance;
            return linkInstance?.GetLinkDocument();
        }

        /// <summary>
        /// The Zone with that element id.
        /// </summary>
        public static Zone GetZoneById(int id)
        {
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            return doc.GetElement(new ElementId(id)) as Zone;
        }
    }
}
