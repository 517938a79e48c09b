// Stand-in for Dynamo: the node attributes, NodeModel, the dropdown base the nodes derive from,
// and the AST they build, which it also runs as Dynamo's engine would. Not Dynamo itself.
using Dynamo.Graph.Nodes;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.DesignScript.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public class IsVisibleInDynamoLibraryAttribute : Attribute
    {
        public IsVisibleInDynamoLibraryAttribute(bool visible)
        {
        }
    }
}

namespace Dynamo.Graph.Nodes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeNameAttribute : Attribute
    {
        public NodeNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NodeCategoryAttribute : Attribute
    {
        public NodeCategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NodeDescriptionAttribute : Attribute
    {
        public NodeDescriptionAttribute(string description)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IsDesignScriptCompatibleAttribute : Attribute
    {
    }

    /// <summary>A node's port, as a saved graph hands it back; the stand-in keeps nothing of it.</summary>
    public class PortModel
    {
    }

    public abstract class NodeModel
    {
        public virtual IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            return new List<AssociativeNode>();
        }

        public IdentifierNode GetAstIdentifierForOutputIndex(int outputIndex)
        {
            return new IdentifierNode("out" + outputIndex);
        }
    }
}

namespace Dynamo.Utilities
{
    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}

namespace CoreNodeModels
{
    public class DynamoDropDownItem
    {
        public DynamoDropDownItem(string name, object item)
        {
            Name = name;
            Item = item;
        }

        public string Name { get; }

        public object Item { get; }
    }

    public abstract class DSDropDownBase : NodeModel
    {
        public enum SelectionState
        {
            Done,
            Restore
        }

        /// <summary>Lists the items at once, as a node placed on the canvas does.</summary>
        protected DSDropDownBase(string outputName)
        {
            PopulateItems();
        }

        /// <summary>Lists the items at once, as a node reopened from a saved graph does.</summary>
        protected DSDropDownBase(string outputName, IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts)
        {
            PopulateItems();
        }

        /// <summary>Listed again from the document each time; not saved with the graph.</summary>
        [JsonIgnore]
        public ObservableCollection<DynamoDropDownItem> Items { get; set; } = new ObservableCollection<DynamoDropDownItem>();

        /// <summary>The chosen item's index in Items; -1 when nothing is chosen.</summary>
        public int SelectedIndex { get; set; } = -1;

        protected abstract SelectionState PopulateItemsCore(string currentSelection);

        /// <summary>
        /// Lists the items again; on Restore the item selected before is selected again where its
        /// name is still listed.
        /// </summary>
        public void PopulateItems()
        {
            string selected = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex].Name : null;
            if (PopulateItemsCore(selected) == SelectionState.Restore && selected != null)
            {
                int index = Items.ToList().FindIndex(x => x.Name == selected);
                if (index != -1)
                {
                    SelectedIndex = index;
                }
            }
        }
    }
}

namespace ProtoCore.AST
{
    public abstract class Node
    {
    }
}

namespace ProtoCore.AST.AssociativeAST
{
    /// <summary>A node of the AST a node model builds; Evaluate runs it as Dynamo's engine would.</summary>
    public abstract class AssociativeNode : Node
    {
        public abstract object Evaluate();
    }

    /// <summary>An int, bool or string literal, or null.</summary>
    public class LiteralNode : AssociativeNode
    {
        public LiteralNode(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override object Evaluate()
        {
            return Value;
        }
    }

    public class FunctionCallNode : AssociativeNode
    {
        public FunctionCallNode(Delegate function, List<AssociativeNode> arguments)
        {
            Function = function;
            Arguments = arguments;
        }

        public Delegate Function { get; }

        public List<AssociativeNode> Arguments { get; }

        public override object Evaluate()
        {
            return Function.DynamicInvoke(Arguments.Select(a => a.Evaluate()).ToArray());
        }
    }

    public class IdentifierNode
    {
        public IdentifierNode(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class AssignmentNode : AssociativeNode
    {
        public AssignmentNode(IdentifierNode left, AssociativeNode right)
        {
            Left = left;
            Right = right;
        }

        public IdentifierNode Left { get; }

        public AssociativeNode Right { get; }

        public override object Evaluate()
        {
            return Right.Evaluate();
        }
    }

    public static class AstFactory
    {
        public static AssociativeNode BuildNullNode()
        {
            return new LiteralNode(null);
        }

        public static AssociativeNode BuildIntNode(int value)
        {
            return new LiteralNode(value);
        }

        public static AssociativeNode BuildBooleanNode(bool value)
        {
            return new LiteralNode(value);
        }

        public static AssociativeNode BuildStringNode(string value)
        {
            return new LiteralNode(value);
        }

        public static AssociativeNode BuildFunctionCall<T, TResult>(Func<T, TResult> function, List<AssociativeNode> arguments)
        {
            return new FunctionCallNode(function, arguments);
        }

        public static AssociativeNode BuildFunctionCall<T1, T2, TResult>(Func<T1, T2, TResult> function, List<AssociativeNode> arguments)
        {
            return new FunctionCallNode(function, arguments);
        }

        public static AssociativeNode BuildAssignment(IdentifierNode left, AssociativeNode right)
        {
            return new AssignmentNode(left, right);
        }
    }
}
