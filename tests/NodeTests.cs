/*
 * Checks each dropdown node against a small in-memory model: a test makes a document current
 * through Open, builds a node, sets SelectedIndex, and compares the listed item names and what
 * Program.Run gives for the node's output. Open has to come before the node is built, because the
 * node lists its items from the current document while it is constructed. Every test replaces the
 * one shared current document, so the tests must not run side by side.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using CoreNodeModels;
using Example;
using Newtonsoft.Json;
using QuasarIINodeModels;
using RevitServices.Persistence;
using System;
using System.Linq;
using Xunit;

// The nodes read the one current document, as in the host, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class NodeTests
    {
        /// <summary>
        /// Adds the contents in the given order, so the n-th element passed gets element id n,
        /// while worksets take no id, and then makes the document current in place of whatever an
        /// earlier test left there.
        /// </summary>
        static Document Open(params object[] contents)
        {
            var doc = new Document("Model");
            foreach (object content in contents)
            {
                if (content is Workset workset)
                    doc.Add(workset);
                else
                    doc.Add((Element)content);
            }
            DocumentManager.Instance.CurrentDBDocument = doc;
            return doc;
        }

        static string[] Names(DSDropDownBase node) => node.Items.Select(x => x.Name).ToArray();

        [Fact]
        public void ViewSheets_ListsNumberAndNameAsText_AndOutputsTheChosenSheet()
        {
            var plan = new ViewSheet("A2", "Plan");
            Open(plan, new ViewSheet("A10", "Section"), new ViewSheet("A101", "Roof"));

            var node = new ViewSheetUIDropDown();
            // The rows are expected sorted as text, not by number ("A10" < "A101" < "A2"), so
            // index 2 picks the sheet that was added first.
            node.SelectedIndex = 2;

            Assert.Equal(new[] { "A10 [Section]", "A101 [Roof]", "A2 [Plan]" }, Names(node));
            Assert.Same(plan, Program.Run(node));
        }

        [Theory]
        [InlineData(typeof(FloorPlanVFTypeUIDropDown), ViewFamily.FloorPlan)]
        [InlineData(typeof(CeilingPlanVFTypeUIDropDown), ViewFamily.CeilingPlan)]
        [InlineData(typeof(ThreeDVFTypeUIDropDown), ViewFamily.ThreeDimensional)]
        [InlineData(typeof(ElevationVFTypeUIDropDown), ViewFamily.Elevation)]
        public void ViewFamilyTypes_ListOnlyTheirFamily_AndOutputTheChosenType(Type nodeType, ViewFamily family)
        {
            // Each family gets two types with the "B" one added first, so the expected list shows
            // both that other families are left out and that the rows are sorted by name, putting
            // the "A" type at index 0.
            var types = Enum.GetValues<ViewFamily>()
                .SelectMany(f => new[] { new ViewFamilyType(f, f + " B"), new ViewFamilyType(f, f + " A") }).ToArray();
            Open(types);

            var node = (DSDropDownBase)Activator.CreateInstance(nodeType);
            node.SelectedIndex = 0;

            Assert.Equal(new[] { family + " A", family + " B" }, Names(node));
            Assert.Same(types.Single(t => t.Name == family + " A"), Program.Run(node));
        }

        [Fact]
        public void ViewTypes_ListsEveryMemberByName_AndOutputsTheChosenName()
        {
            // The names come from the ViewType enum rather than from elements, so an empty
            // document is enough; the index of "Section" is looked up by name because its position
            // depends on the sorting.
            Open();

            var node = new ViewTypeUIDropDown();
            node.SelectedIndex = Names(node).ToList().IndexOf("Section");

            Assert.Equal(Enum.GetNames<ViewType>().OrderBy(x => x), Names(node));
            Assert.Equal("Section", Program.Run(node));
        }

        [Fact]
        public void NodeReopenedFromSavedGraph_ListsTheDocumentAgain_AndKeepsItsSelectedIndex()
        {
            var roof = new ViewSheet("A3", "Roof");
            Open(new ViewSheet("A1", "Plan"), roof);

            // Items is not read from the JSON, so the rows come from the current document as the
            // node is rebuilt, while SelectedIndex 1 comes from the saved text and must still
            // point at the second sheet.
            var node = JsonConvert.DeserializeObject<ViewSheetUIDropDown>("{\"InPorts\":[],\"OutPorts\":[{}],\"SelectedIndex\":1}");

            Assert.Equal(new[] { "A1 [Plan]", "A3 [Roof]" }, Names(node));
            Assert.Equal(1, node.SelectedIndex);
            Assert.Same(roof, Program.Run(node));
        }

        [Theory]
        [InlineData(typeof(ViewSheetUIDropDown))]
        [InlineData(typeof(FloorPlanVFTypeUIDropDown))]
        [InlineData(typeof(CeilingPlanVFTypeUIDropDown))]
        [InlineData(typeof(ThreeDVFTypeUIDropDown))]
        [InlineData(typeof(ElevationVFTypeUIDropDown))]
        [InlineData(typeof(WorksetKindUIDropDown))]
        [InlineData(typeof(LinkDocUIDropDown))]
        [InlineData(typeof(ZoneUIDropDown))]
        public void DocumentWithoutTheKind_GivesThePlaceholderRowSelected_AndOutputsNull(Type nodeType)
        {
            // The model holds only a plain Element, so none of the kinds is found; every node is
            // expected to show a single selected row whose item is null, and its output then
            // evaluates to null.
            Open(new Element("Wall"));

            var node = (DSDropDownBase)Activator.CreateInstance(nodeType);

            Assert.Single(node.Items);
            Assert.Null(node.Items[0].Item);
            Assert.Equal(0, node.SelectedIndex);
            Assert.Null(Program.Run(node));
        }

        [Fact]
        public void Worksets_ListsUserWorksetsByName_OutputNullUntilOneIsChosen_AndThenTheChosenWorkset()
        {
            var walls = new Workset("Walls", WorksetKind.UserWorkset);
            Open(walls, new Workset("Core", WorksetKind.UserWorkset));

            var node = new WorksetKindUIDropDown();
            // Nothing is chosen yet, so SelectedIndex is still -1 and the output is expected to
            // give null rather than a workset.
            Assert.Null(Program.Run(node));
            // Sorted by name the rows are "Core", "Walls", so index 1 is the workset added first.
            node.SelectedIndex = 1;

            Assert.Equal(new[] { "Core", "Walls" }, Names(node));
            Assert.Same(walls, Program.Run(node));
        }

        [Fact]
        public void LinkDocuments_NumberFurtherInstances_LeaveUnloadedOut_AndOutputTheChosenDocument()
        {
            var third = new Document("Structure, third instance");
            var mep = new Document("MEP");
            Open(new RevitLinkInstance("Structure.rvt : 1 : location", new Document("Structure")),
                new RevitLinkInstance("Structure.rvt : 2 : location", new Document("Structure")),
                new RevitLinkInstance("Structure.rvt : 3 : location", third),
                new RevitLinkInstance("Site.rvt : 4 : location", null),
                new RevitLinkInstance("MEP.rvt : 5 : location", mep));

            var node = new LinkDocUIDropDown();

            // Expected: each name is cut at its first colon, keeping the trailing space; later
            // instances of a repeated name get " (1)", " (2)" in document order; the unloaded Site
            // link has no row; and "MEP.rvt " sorts first.
            Assert.Equal(new[] { "MEP.rvt ", "Structure.rvt ", "Structure.rvt  (1)", "Structure.rvt  (2)" }, Names(node));
            node.SelectedIndex = 0;
            Assert.Same(mep, Program.Run(node));
            // Index 3 is "Structure.rvt  (2)", the third Structure instance, so its own linked
            // document must come back and not one of the other two.
            node.SelectedIndex = 3;
            Assert.Same(third, Program.Run(node));
        }

        [Fact]
        public void LinkDocuments_WithOnlyUnloadedLinks_ListNothing_AndOutputNull()
        {
            Open(new RevitLinkInstance("Site.rvt : 1 : location", null));

            var node = new LinkDocUIDropDown();

            // Unlike the placeholder row of the other nodes when nothing is found, this node is
            // expected to list no row at all, leaving SelectedIndex at -1 with a null output.
            Assert.Empty(node.Items);
            Assert.Null(Program.Run(node));
        }

        [Fact]
        public void Zones_GiveEachEqualNameItsOwnRow_AndOutputTheChosenZone()
        {
            var east = new Zone("East");
            var otherEast = new Zone("East");
            Open(east, new Zone("West"), otherEast);

            var node = new ZoneUIDropDown();

            // The two "East" zones keep separate rows in document order, so index 0 gives the zone
            // with id 1 and index 1 the zone with id 3.
            Assert.Equal(new[] { "East", "East", "West" }, Names(node));
            node.SelectedIndex = 0;
            Assert.Same(east, Program.Run(node));
            node.SelectedIndex = 1;
            Assert.Same(otherEast, Program.Run(node));
        }
    }
}
