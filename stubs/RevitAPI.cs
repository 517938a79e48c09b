// Stand-in for the Revit API: an in-memory document holding elements and worksets, with only the
// members that the nodes, RvtModelFunctions and the example call. Not Revit itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Keeps a model in memory: Document holds plain lists of elements and worksets, Add appends to
    /// them, and GetElement and both collectors scan those lists; unlike Revit, documents and
    /// elements come from public constructors and are added without a transaction.
    /// </summary>
    public class Document
    {
        internal readonly List<Element> Elements = new List<Element>();
        internal readonly List<Workset> Worksets = new List<Workset>();

        public Document(string title)
        {
            Title = title;
        }

        public string Title { get; }

        /// <summary>Adds an element and gives it the next element id, starting at 1.</summary>
        public void Add(Element element)
        {
            Elements.Add(element);
            element.Id = new ElementId(Elements.Count);
        }

        public void Add(Workset workset)
        {
            Worksets.Add(workset);
        }

        public Element GetElement(ElementId id)
        {
            return Elements.FirstOrDefault(e => e.Id.IntegerValue == id.IntegerValue);
        }
    }

    public class ElementId
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }
    }

    public class Element
    {
        public Element(string name)
        {
            Name = name;
        }

        public ElementId Id { get; internal set; }

        public string Name { get; set; }
    }

    public enum ViewFamily
    {
        FloorPlan,
        CeilingPlan,
        Elevation,
        ThreeDimensional
    }

    public class ViewFamilyType : Element
    {
        public ViewFamilyType(ViewFamily viewFamily, string name) : base(name)
        {
            ViewFamily = viewFamily;
        }

        public ViewFamily ViewFamily { get; }
    }

    public class ViewSheet : Element
    {
        public ViewSheet(string sheetNumber, string name) : base(name)
        {
            SheetNumber = sheetNumber;
        }

        public string SheetNumber { get; }
    }

    public class RevitLinkInstance : Element
    {
        private readonly Document linkDocument;

        /// <param name="linkDocument">The linked document, or null while the link is unloaded.</param>
        public RevitLinkInstance(string name, Document linkDocument) : base(name)
        {
            this.linkDocument = linkDocument;
        }

        public Document GetLinkDocument()
        {
            return linkDocument;
        }
    }

    public enum ViewType
    {
        Undefined,
        FloorPlan,
        EngineeringPlan,
        AreaPlan,
        CeilingPlan,
        Elevation,
        Section,
        Detail,
        ThreeD,
        Schedule,
        DraftingView,
        DrawingSheet,
        Legend,
        Report,
        ProjectBrowser,
        SystemBrowser,
        CostReport,
        LoadsReport,
        PresureLossReport,
        PanelSchedule,
        ColumnSchedule,
        Walkthrough,
        Rendering,
        SystemsAnalysisReport,
        Internal
    }

    public enum WorksetKind
    {
        /// <summary>
        /// Revit has more workset kinds than this one, so here OfKind(UserWorkset) keeps every
        /// workset.
        /// </summary>
        UserWorkset
    }

    public class Workset
    {
        public Workset(string name, WorksetKind kind)
        {
            Name = name;
            Kind = kind;
        }

        public string Name { get; }

        public WorksetKind Kind { get; }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = document.Elements;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType);
            return this;
        }

        /// <summary>
        /// Unlike Revit, which throws when a collector with no filter applied is enumerated, this
        /// one then yields every element.
        /// </summary>
        public IEnumerator<Element> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class FilteredWorksetCollector
    {
        private IEnumerable<Workset> worksets;

        public FilteredWorksetCollector(Document document)
        {
            worksets = document.Worksets;
        }

        public FilteredWorksetCollector OfKind(WorksetKind kind)
        {
            worksets = worksets.Where(w => w.Kind == kind);
            return this;
        }

        public IList<Workset> ToWorksets()
        {
            return worksets.ToList();
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Zone : Element
    {
        public Zone(string name) : base(name)
        {
        }
    }
}
