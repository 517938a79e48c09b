/*
 * Lists the elevation view family types of the active Revit document in a dropdown node and turns
 * the chosen one into a graph expression. PopulateItemsCore fills Items with each ViewFamilyType
 * object as an item value and then sorts them. When no such type exists, it adds a single
 * placeholder with a null value instead. BuildOutputAst reads the item at SelectedIndex and emits
 * a call that looks the element up by its integer id, so the element is fetched when the graph
 * runs rather than carried as the stored object.
 */
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using CoreNodeModels;
using Dynamo.Graph.Nodes;
using Dynamo.Utilities;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;
using System;
using System.Collections.Generic;
using System.Linq;
using static ProtoCore.AST.Node;

namespace QuasarIINodeModels
{
    [NodeName("Elevation ViewFamilyTypes")]
    [NodeCategory("QuasarII.ViewUtility.ViewFamilyType")]
    [NodeDescription("Get an Elevation ViewFamilyType from the current document.")]
    [IsDesignScriptCompatible]
    [IsVisibleInDynamoLibrary(true)]
    public class ElevationVFTypeUIDropDown : DSDropDownBase
    {
        /// <summary>
        /// Placeholder label shown when no elevation type exists; its item value is null, which
        /// BuildOutputAst treats as no selection.
        /// </summary>
        readonly string NoType = $"ViewFamilyType not found!";
        public ElevationVFTypeUIDropDown() : base("ViewFamilyType")
        { }
        [JsonConstructor]
        public ElevationVFTypeUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("ViewFamilyType", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            Items.Clear();
            var doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;

            // Only types whose ViewFamily is Elevation are kept, so plan or section types of the
            // same document never appear in the list.
            var viewFamilyTypes = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .Where(x => x.ViewFamily == ViewFamily.Elevation).ToList<ViewFamilyType>();

            if (viewFamilyTypes.Count == 0)
            {
                Items.Add(new DynamoDropDownItem(NoType, null));
                SelectedIndex = 0;
                return SelectionState.Restore;
            }
            foreach (var vType in viewFamilyTypes)
            {
                Items.Add(new DynamoDropDownItem(vType.Name, vType));
            }
            // Sorting builds a new collection ordered by name, so item positions differ from
            // insertion order and SelectedIndex only has meaning against this sorted list.
            Items = Items.OrderBy(x => x.Name).ToObservableCollection();

            return SelectionState.Done;
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            AssociativeNode node = null;
            // Both an unset selection and the placeholder's null item lead to a null output.
            if (SelectedIndex == -1 || Items[SelectedIndex].Item == null)
            {
                node = AstFactory.BuildNullNode();
            }
            else
            {
                var theSelectedVFType = Items[SelectedIndex].Item as ViewFamilyType;
                // The id goes into the expression as an int, and true is the second argument of
                // ElementSelector.ByElementId, so the element is rebuilt from its id at run time.
                var intNode = AstFactory.BuildIntNode(theSelectedVFType.Id.IntegerValue);
                var booleanNode = AstFactory.BuildBooleanNode(true);
                node = AstFactory.BuildFunctionCall(new Func<int, bool, object>(Revit.Elements.ElementSelector.ByElementId), new List<AssociativeNode>() { intNode, booleanNode });
            }

            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), node) };
        }
    }
}
