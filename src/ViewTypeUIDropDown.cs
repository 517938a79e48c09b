/*
 * Presents every member of Revit's ViewType enumeration as a dropdown and outputs the chosen
 * member's name as a string. PopulateItemsCore takes the list from the enumeration itself rather
 * than from document content, and BuildOutputAst reads only the item label.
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
    [NodeName("ViewTypes")]
    [NodeCategory("QuasarII.ViewUtility.ViewType")]
    [NodeDescription("Collect a Revit ViewType.")]
    [IsDesignScriptCompatible]
    [IsVisibleInDynamoLibrary(true)]
    public class ViewTypeUIDropDown : DSDropDownBase
    {
        public ViewTypeUIDropDown() : base("ViewType")
        { }

        [JsonConstructor]
        public ViewTypeUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("ViewType", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            Items.Clear();
            var doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;

            // Each enum value is stored boxed as the item value, but only its name is used
            // downstream.
            foreach (var viewType in Enum.GetValues(typeof(ViewType)))
            {
                Items.Add(new DynamoDropDownItem(viewType.ToString(), viewType));
            }
            // Sorting by name makes the list alphabetical rather than following the enum's numeric
            // order.
            Items = Items.OrderBy(x => x.Name).ToObservableCollection();

            return SelectionState.Done;
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            AssociativeNode node = null;
            if (SelectedIndex == -1)
            {
                node = AstFactory.BuildNullNode();
            }
            else
            {
                // The output is the name string, not the enum value, so a consumer needing a
                // ViewType must parse it back.
                node = AstFactory.BuildStringNode(Items[SelectedIndex].Name);
            }

            return new List<AssociativeNode>() { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), node) };
        }
    }
}
