/*
 * Lists the Zone elements of the active Revit document in a dropdown and outputs the chosen zone.
 * PopulateItemsCore collects every Zone, labels it by name and stores its ElementId as the item
 * value, sorting by label afterwards. With no zones it shows one placeholder instead.
 * BuildOutputAst converts the stored id to an integer and emits a call to
 * RvtModelFunctions.GetZoneById, so the zone itself is looked up when the graph runs.
 */
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using CoreNodeModels;
using Dynamo.Graph.Nodes;
using Dynamo.Utilities;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;
using QuasarIINodeModelFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using static ProtoCore.AST.Node;

namespace QuasarIINodeModels
{
    [NodeName("Zones")]
    [NodeCategory("QuasarII.ZoneUtility")]
    [NodeDescription("Collect a Zone from the Document.")]
    [IsDesignScriptCompatible]
    [IsVisibleInDynamoLibrary(true)]
    public class ZoneUIDropDown : DSDropDownBase
    {
        /// <summary>
        /// Placeholder label with a null item value, detected by name in BuildOutputAst.
        /// </summary>
        readonly string NoZone = $"Zone not found!";
        public ZoneUIDropDown() : base("Zone")
        { }
        [JsonConstructor]
        public ZoneUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("Zone", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            Items.Clear();
            var doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;

            var zones = new FilteredElementCollector(doc)
                .OfClass(typeof(Zone))
                .Cast<Zone>().ToList<Zone>();

            if (zones.Count == 0)
            {
                Items.Add(new DynamoDropDownItem(NoZone, null));
                // Index 0 is the placeholder, so the node shows its message while BuildOutputAst
                // still yields null for it.
                SelectedIndex = 0;
                return SelectionState.Restore;
            }
            foreach (var zone in zones)
            {
                // Zones with equal names are neither merged nor renumbered, so two items may share
                // a label and differ only by their stored id.
                Items.Add(new DynamoDropDownItem(zone.Name, zone.Id));
            }
            Items = Items.OrderBy(x => x.Name).ToObservableCollection();

            return SelectionState.Done;
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            if (SelectedIndex == -1)
            {
                return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode()) };
            }
            string selectedName = Items[SelectedIndex].Name;
            // The placeholder's null Item must not reach the ElementId cast below.
            if (selectedName == NoZone)
            {
                return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode()) };
            }
            else
            {
                var theZoneId = (ElementId)Items[SelectedIndex].Item;
                // IntegerValue turns the id into an int literal for the emitted call, and
                // GetZoneById receives that int when the graph runs.
                var intNode = AstFactory.BuildIntNode(theZoneId.IntegerValue);
                var argNodes = new List<AssociativeNode>() { intNode };
                Func<int, Autodesk.Revit.DB.Mechanical.Zone> zoneFunction = RvtModelFunctions.GetZoneById;
                var funcResultAssocNode = AstFactory.BuildFunctionCall(zoneFunction, argNodes);
                return new List<AssociativeNode>{AstFactory.BuildAssignment(
                        GetAstIdentifierForOutputIndex(0),
                        funcResultAssocNode)};
            }
        }
    }
}
