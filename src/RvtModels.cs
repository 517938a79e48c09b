/*
 * Provides Dynamo dropdown nodes that list elements of the active Revit document: user worksets,
 * view sheets, and floor plan, ceiling plan and 3D view family types. Each node fills its list in
 * PopulateItemsCore by querying the current database document. If the query finds nothing, it adds
 * one placeholder entry whose item is null. Otherwise it sorts the entries by display name and
 * replaces the Items collection. BuildOutputAst then turns the entry at SelectedIndex into an AST
 * assigned to output port 0. The workset node passes its selection as a name to GetWorksetByName,
 * and the other nodes pass an element id to ElementSelector.ByElementId.
 */
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using CoreNodeModels;
using Dynamo.Graph.Nodes;
using Dynamo.Utilities;
using Newtonsoft.Json;
using RevitServices.Persistence;
using System.Collections.Generic;
using System.Linq;

namespace QuasarIINodeModels
{
    public class RvtModels
    {
        /// <summary>
        /// With only a private constructor, no code outside this class can create an instance of
        /// it.
        /// </summary>
        private RvtModels()
        {
        }
    }

    [NodeName("Worksets"), NodeCategory("QuasarII.WorksetUtility"), NodeDescription("Collect a workset from the current document."), IsDesignScriptCompatible, IsVisibleInDynamoLibrary(true)]
    public class WorksetKindUIDropDown : DSDropDownBase
    {
        /// <summary>
        /// Display text for the single placeholder entry used when the document has no user
        /// worksets; that entry carries a null item.
        /// </summary>
        private readonly string NoWorkset = "Workset not found!";

        public WorksetKindUIDropDown() : base("Workset")
        { }

        [JsonConstructor]
        public WorksetKindUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("Workset", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            // Clearing first keeps a repopulation from appending to entries left over from an
            // earlier pass.
            this.Items.Clear();
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            // OfKind keeps only user worksets, so worksets of any other kind never appear in the
            // list.
            List<Workset> worksets = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).ToWorksets().ToList();

            if (worksets.Count == 0)
            {
                this.Items.Add(new DynamoDropDownItem(NoWorkset, null));
                // Selecting the placeholder gives the node a valid index of 0 rather than leaving
                // it with no selection.
                this.SelectedIndex = 0;
                return SelectionState.Restore;
            }

            foreach (Workset ws in worksets)
            {
                this.Items.Add(new DynamoDropDownItem(ws.Name, ws));
            }
            
            // The collection is rebuilt in name order, so SelectedIndex refers to the sorted list,
            // not the collector's order; for example, worksets collected as "Shared", "Core" and
            // "Interior" become "Core", "Interior", "Shared".
            this.Items = this.Items.OrderBy(x => x.Name).ToObservableCollection();

            return SelectionState.Restore; 
        }

        public override IEnumerable<ProtoCore.AST.AssociativeAST.AssociativeNode> BuildOutputAst(List<ProtoCore.AST.AssociativeAST.AssociativeNode> inputAstNodes)
        {
            // An index of -1 means nothing is selected, and the output becomes null. This is the
            // only null case here, because any other index passes its entry's display name on.
            if (this.SelectedIndex == -1)
            {
                return new []{ ProtoCore.AST.AssociativeAST.AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), ProtoCore.AST.AssociativeAST.AstFactory.BuildNullNode())};
            }

            // The workset is identified by its display name rather than by the stored Workset
            // object, and that name is embedded in the graph as a string literal.
            var str = ProtoCore.AST.AssociativeAST.AstFactory.BuildStringNode(Items[SelectedIndex].Name);

            var inputs = new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { str };

            // The delegate only names the function the graph will call at run time; the workset
            // lookup by name happens when the graph is evaluated, not while the AST is built.
            var func = new System.Func<string, Workset>(QuasarIINodeModelFunctions.RvtModelFunctions.GetWorksetByName);

            var function = ProtoCore.AST.AssociativeAST.AstFactory.BuildFunctionCall<string,Workset>(
                func, inputs);

            var assign = new List<ProtoCore.AST.AssociativeAST.AssociativeNode>
            {
                ProtoCore.AST.AssociativeAST.AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), function)
            };

            // The single assignment binds the call result to output port 0, the node's only
            // output.
            return assign;
        }


    }

    [NodeName("View Sheets"), NodeCategory("QuasarII.ViewUtility.ViewSheet"), NodeDescription("Get a sheet from the current document."), IsDesignScriptCompatible, IsVisibleInDynamoLibrary(true)]
    public class ViewSheetUIDropDown : DSDropDownBase
    {
        /// <summary>
        /// Display text for the placeholder entry used when the document contains no ViewSheet
        /// elements; its item is null.
        /// </summary>
        private readonly string NoSheet = "Sheet not found!";

        public ViewSheetUIDropDown() : base("ViewSheet")
        { }

        [JsonConstructor]
        public ViewSheetUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("ViewSheet", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            this.Items.Clear();
            Document doc = DocumentManager.Instance.CurrentDBDocument;

            var collector = new FilteredElementCollector(doc);

            // OfClass filters the collector to ViewSheet elements, so the Cast that follows does
            // not meet other element types.
            List<ViewSheet> sheets = collector
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .ToList();

            if (sheets.Count == 0)
            {
                this.Items.Add(new DynamoDropDownItem(NoSheet, null));
                this.SelectedIndex = 0;
                return SelectionState.Restore;
            }

            foreach (ViewSheet sheet in sheets)
            {
                // Combines the sheet number with the sheet name, so sheet number "A101" named
                // "Plans" is shown as "A101 [Plans]". Because the number comes first, the sort
                // below orders sheets mainly by number.
                string name = $"{sheet.SheetNumber} [{sheet.Name}]";
                this.Items.Add(new DynamoDropDownItem(name, sheet));
            }

            // Sorting replaces Items with a new collection, so indexes set before this point refer
            // to the unsorted order.
            this.Items = this.Items.OrderBy(x => x.Name).ToObservableCollection();

            return SelectionState.Restore;
        }

        public override IEnumerable<ProtoCore.AST.AssociativeAST.AssociativeNode> BuildOutputAst(List<ProtoCore.AST.AssociativeAST.AssociativeNode> inputAstNodes)
        {
            ProtoCore.AST.AssociativeAST.AssociativeNode resolved = null;


            // The -1 test runs first, so the short-circuit keeps Items[-1] from ever being read. A
            // null item marks the placeholder entry, which also yields null.
            if (this.SelectedIndex == -1 || this.Items[SelectedIndex].Item == null)
            {
                resolved = ProtoCore.AST.AssociativeAST.AstFactory.BuildNullNode();
            }
            else
            {
                // Entries other than the placeholder are built from ViewSheet objects in
                // PopulateItemsCore, so this cast finds a sheet for them.
                var sheet = this.Items[SelectedIndex].Item as ViewSheet;

                // The element id is embedded as an integer literal, and
                // ElementSelector.ByElementId receives it with a constant true as its second
                // argument when the graph runs.
                var id = ProtoCore.AST.AssociativeAST.AstFactory.BuildIntNode(sheet.Id.IntegerValue);
                var input = ProtoCore.AST.AssociativeAST.AstFactory.BuildBooleanNode(true);

                resolved = ProtoCore.AST.AssociativeAST.AstFactory.BuildFunctionCall<int, bool, object>
                    (Revit.Elements.ElementSelector.ByElementId, new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { id, input });
            }

            // Both branches feed the same assignment, so output port 0 receives either null or the
            // selected element.
            var assign = ProtoCore.AST.AssociativeAST.AstFactory.BuildAssignment(this.GetAstIdentifierForOutputIndex(0), resolved);

            return new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { assign };
        }

    }

    [NodeName("FloorPlan ViewFamilyTypes"), NodeCategory("QuasarII.ViewUtility.ViewFamilyType"), NodeDescription("Get a FloorPlan ViewFamilyType from the current document."), IsDesignScriptCompatible, IsVisibleInDynamoLibrary(true)]
    public class FloorPlanVFTypeUIDropDown : DSDropDownBase
    {
        /// <summary>
        /// Placeholder text for a document with no floor plan view family types; the entry's item
        /// is null.
        /// </summary>
        private readonly string NoType = "ViewFamilyType not found!";

        public FloorPlanVFTypeUIDropDown() : base("ViewFamilyType")
        { }

        [JsonConstructor]
        public FloorPlanVFTypeUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("ViewFamilyType", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            this.Items.Clear();
            Document doc = DocumentManager.Instance.CurrentDBDocument;

            var collector = new FilteredElementCollector(doc);

            // All ViewFamilyType elements are collected and then filtered in memory to the
            // FloorPlan view family.
            List<ViewFamilyType> types = collector
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .Where(x => x.ViewFamily == ViewFamily.FloorPlan)
                .ToList();

            if (types.Count == 0)
            {
                this.Items.Add(new DynamoDropDownItem(NoType, null));
                this.SelectedIndex = 0;
                return SelectionState.Restore;
            }

            foreach (ViewFamilyType type in types)
            {
                this.Items.Add(new DynamoDropDownItem(type.Name, type));
            }

            // After this reordering, SelectedIndex refers to the alphabetical position of a type
            // name.
            this.Items = this.Items.OrderBy(x => x.Name).ToObservableCollection();

            return SelectionState.Restore;
        }

        public override IEnumerable<ProtoCore.AST.AssociativeAST.AssociativeNode> BuildOutputAst(List<ProtoCore.AST.AssociativeAST.AssociativeNode> inputAstNodes)
        {
            ProtoCore.AST.AssociativeAST.AssociativeNode resolved = null;

            // As in the sheet node, an unselected node or the null placeholder produces a null
            // output instead of an element lookup.
            if (this.SelectedIndex == -1 || this.Items[SelectedIndex].Item == null)
            {
                resolved = ProtoCore.AST.AssociativeAST.AstFactory.BuildNullNode();
            }
            else
            {
                var vftype = this.Items[SelectedIndex].Item as ViewFamilyType;

                // Only the integer id goes into the graph, and the element is looked up by that id
                // at evaluation time.
                var id = ProtoCore.AST.AssociativeAST.AstFactory.BuildIntNode(vftype.Id.IntegerValue);
                var input = ProtoCore.AST.AssociativeAST.AstFactory.BuildBooleanNode(true);

                resolved = ProtoCore.AST.AssociativeAST.AstFactory.BuildFunctionCall<int,bool,object>
                    (Revit.Elements.ElementSelector.ByElementId, new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { id, input });
            }

            var assign = ProtoCore.AST.AssociativeAST.AstFactory.BuildAssignment(this.GetAstIdentifierForOutputIndex(0), resolved);

            return new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { assign };
        }

    }

    [NodeName("CeilingPlan ViewFamilyTypes"), NodeCategory("QuasarII.ViewUtility.ViewFamilyType"), NodeDescription("Get a CeilingPlan ViewFamilyType from the current document."), IsDesignScriptCompatible, IsVisibleInDynamoLibrary(true)]
    public class CeilingPlanVFTypeUIDropDown : DSDropDownBase
    {
        /// <summary>
        /// Placeholder text for a document with no ceiling plan view family types.
        /// </summary>
        private readonly string NoType = "ViewFamilyType not found!";

        public CeilingPlanVFTypeUIDropDown() : base("ViewFamilyType")
        { }

        [JsonConstructor]
        public CeilingPlanVFTypeUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("ViewFamilyType", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            this.Items.Clear();
            Document doc = DocumentManager.Instance.CurrentDBDocument;

            var collector = new FilteredElementCollector(doc);

            // The in-memory filter keeps only types whose ViewFamily is CeilingPlan; otherwise
            // this method works the same way as the floor plan node.
            List<ViewFamilyType> types = collector
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .Where(x => x.ViewFamily == ViewFamily.CeilingPlan)
                .ToList();

            if (types.Count == 0)
            {
                this.Items.Add(new DynamoDropDownItem(NoType, null));
                this.SelectedIndex = 0;
                return SelectionState.Restore;
            }

            foreach (ViewFamilyType type in types)
            {
                this.Items.Add(new DynamoDropDownItem(type.Name, type));
            }

            // Sorting by name happens after the empty check, so the placeholder path returns early
            // and never sorts.
            this.Items = this.Items.OrderBy(x => x.Name).ToObservableCollection();

            return SelectionState.Restore;
        }

        public override IEnumerable<ProtoCore.AST.AssociativeAST.AssociativeNode> BuildOutputAst(List<ProtoCore.AST.AssociativeAST.AssociativeNode> inputAstNodes)
        {

            ProtoCore.AST.AssociativeAST.AssociativeNode resolved = null;

            // An index of -1 or the placeholder's null item leads to a null output.
            if (this.SelectedIndex == -1 || this.Items[SelectedIndex].Item == null)
            {
                resolved = ProtoCore.AST.AssociativeAST.AstFactory.BuildNullNode();
            }
            else
            {
                var vftype = this.Items[SelectedIndex].Item as ViewFamilyType;

                // The integer element id is embedded as a literal and resolved through
                // ElementSelector.ByElementId when the graph runs.
                var id = ProtoCore.AST.AssociativeAST.AstFactory.BuildIntNode(vftype.Id.IntegerValue);
                var input = ProtoCore.AST.AssociativeAST.AstFactory.BuildBooleanNode(true);

                resolved = ProtoCore.AST.AssociativeAST.AstFactory.BuildFunctionCall<int, bool, object>
                    (Revit.Elements.ElementSelector.ByElementId, new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { id, input });
            }

            var assign = ProtoCore.AST.AssociativeAST.AstFactory.BuildAssignment(this.GetAstIdentifierForOutputIndex(0), resolved);

            return new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { assign };
        }
    }

    [NodeName("ThreeD ViewFamilyTypes"), NodeCategory("QuasarII.ViewUtility.ViewFamilyType"), NodeDescription("Get a 3D ViewFamilyType from the current document."), IsDesignScriptCompatible, IsVisibleInDynamoLibrary(true)]
    public class ThreeDVFTypeUIDropDown : DSDropDownBase
    {
        /// <summary>
        /// Placeholder text for a document with no 3D view family types.
        /// </summary>
        private readonly string NoType = "ViewFamilyType not found!";

        public ThreeDVFTypeUIDropDown() : base("ViewFamilyType")
        { }

        [JsonConstructor]
        public ThreeDVFTypeUIDropDown(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts) : base("ViewFamilyType", inPorts, outPorts)
        { }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            this.Items.Clear();
            Document doc = DocumentManager.Instance.CurrentDBDocument;

            var collector = new FilteredElementCollector(doc);

            // ThreeDimensional restricts the list to view family types used for 3D views.
            List<ViewFamilyType> types = collector
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .Where(x => x.ViewFamily == ViewFamily.ThreeDimensional)
                .ToList();

            if (types.Count == 0)
            {
                this.Items.Add(new DynamoDropDownItem(NoType, null));
                this.SelectedIndex = 0;
                return SelectionState.Restore;
            }

            foreach (ViewFamilyType type in types)
            {
                this.Items.Add(new DynamoDropDownItem(type.Name, type));
            }

            // The rebuilt collection is in name order, and SelectedIndex indexes into it.
            this.Items = this.Items.OrderBy(x => x.Name).ToObservableCollection();

            return SelectionState.Restore;
        }

        public override IEnumerable<ProtoCore.AST.AssociativeAST.AssociativeNode> BuildOutputAst(List<ProtoCore.AST.AssociativeAST.AssociativeNode> inputAstNodes)
        {

            ProtoCore.AST.AssociativeAST.AssociativeNode resolved = null;

            // The index check comes first, so an empty selection never indexes into Items.
            if (this.SelectedIndex == -1 || this.Items[SelectedIndex].Item == null)
            {
                resolved = ProtoCore.AST.AssociativeAST.AstFactory.BuildNullNode();
            }
            else
            {
                var vftype = this.Items[SelectedIndex].Item as ViewFamilyType;

                // The selected type's element id becomes an integer literal in the graph and is
                // passed with a constant true to ElementSelector.ByElementId.
                var id = ProtoCore.AST.AssociativeAST.AstFactory.BuildIntNode(vftype.Id.IntegerValue);
                var input = ProtoCore.AST.AssociativeAST.AstFactory.BuildBooleanNode(true);

                resolved = ProtoCore.AST.AssociativeAST.AstFactory.BuildFunctionCall<int, bool, object>
                    (Revit.Elements.ElementSelector.ByElementId, new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { id, input });
            }

            // The result, either null or the element lookup call, is assigned to output port 0.
            var assign = ProtoCore.AST.AssociativeAST.AstFactory.BuildAssignment(this.GetAstIdentifierForOutputIndex(0), resolved);

            return new List<ProtoCore.AST.AssociativeAST.AssociativeNode> { assign };
        }

    }


}
