/*
 * Offers the loaded Revit links of the active document as a dropdown and outputs the chosen link's
 * Document. PopulateItemsCore walks every RevitLinkInstance and skips those without a loaded
 * document. It gives each remaining instance a unique label derived from its name and stores the
 * instance's ElementId as the item value. BuildOutputAst turns that id into an integer and emits a
 * call to RvtModelFunctions.GetLinkDocumentById, so the document is resolved when the graph runs.
 * A placeholder item, matched by its label, stands for the case with no link instances at all.
 */
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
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
    [NodeName("Link Documents")]
    [NodeCategory("QuasarII.LinkDocument")]
    [NodeDescription("Collect a loaded Linked Document.")]
    [IsDesignScriptCompatible]
    [IsVisibleInDynamoLibrary(true)]
    public class LinkDocUIDropDown : DSDropDownBase
    {
        /// <summary>
        /// Placeholder label; BuildOutputAst recognises it by comparing names, since its item value
        /// is null.
        /// </summary>
        readonly string NoLink = $"Loaded Link not found!";
        public LinkDocUIDropDown() : base("LinkDocument")
        { }
        [JsonConstructor]
        public LinkDocUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("LinkDocument", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            Items.Clear();
            var doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;

            var linkDocs = new SortedDictionary<string, Autodesk.Revit.DB.Document>();
            // Counts how many times each base name has been seen, so later instances with the same
            // base name can be numbered.
            var linkDocNamesDict = new Dictionary<string, int>();
            var linkInstDocs = new FilteredElementCollector(doc)
                .OfClass(typeof(RevitLinkInstance))
                .Cast<RevitLinkInstance>().ToList<RevitLinkInstance>();

            // The placeholder is added only when there are no link instances at all; if instances
            // exist but none has a loaded document, the loop adds nothing and the list stays
            // empty.
            if (linkInstDocs.Count == 0)
            {
                Items.Add(new DynamoDropDownItem(NoLink, null));
                SelectedIndex = 0;
                return SelectionState.Restore;
            }
            foreach (var linkInstDoc in linkInstDocs)
            {
                if (linkInstDoc.GetLinkDocument() != null)
                {
                    // The label is the part of the instance name before the first colon, so
                    // several instances of the same link share a base name.
                    string linkDocName = linkInstDoc.Name.Split(':')[0];
                    if (!linkDocs.ContainsKey(linkDocName))
                    {
                        linkDocs.Add(linkDocName, linkInstDoc.GetLinkDocument());
                        linkDocNamesDict.Add(linkDocName, 1);
                        Items.Add(new DynamoDropDownItem(linkDocName, linkInstDoc.Id));
                    }
                    else
                    {
                        // Duplicates are numbered from the counter: for base name A, the first
                        // instance is listed as A, the second as A (1) and the third as A (2),
                        // with the counter rising by one each time.
                        int tempVersionInt = linkDocNamesDict[linkDocName];
                        string tmpLinkDocName = linkDocName + " (" + tempVersionInt + ")";
                        linkDocs.Add(tmpLinkDocName, linkInstDoc.GetLinkDocument());
                        linkDocNamesDict[linkDocName]++;
                        Items.Add(new DynamoDropDownItem(tmpLinkDocName, linkInstDoc.Id));
                    }
                }
            }
            // Sorting replaces the collection by label order, so the numbered duplicates sit right
            // after their base name.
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
            if (selectedName == NoLink)
            {
                return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode()) };
            }
            else
            {
                var theLinkId = (ElementId)Items[SelectedIndex].Item;
                var intNode = AstFactory.BuildIntNode(theLinkId.IntegerValue);
                var argNodes = new List<AssociativeNode>() { intNode };
                // Binding the method to an explicitly typed Func gives BuildFunctionCall a
                // delegate to emit a call from; the lookup itself runs only when the graph
                // executes.
                Func<int, Autodesk.Revit.DB.Document> linkDocFunction = RvtModelFunctions.GetLinkDocumentById;
                var funcResultAssocNode = AstFactory.BuildFunctionCall(linkDocFunction, argNodes);
                return new List<AssociativeNode>{AstFactory.BuildAssignment(
                        GetAstIdentifierForOutputIndex(0),
                        funcResultAssocNode)};
            }
        }
    }
}
