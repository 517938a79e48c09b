// Does Dynamo's part for the nodes: opens a plain text model as the current Revit document, then
// creates every node of the node assembly and runs its output for each listed item.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using CoreNodeModels;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;
using QuasarIINodeModels;
using RevitServices.Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            DocumentManager.Instance.CurrentDBDocument = ReadModel(args[0]);

            var nodeTypes = typeof(WorksetKindUIDropDown).Assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<NodeNameAttribute>() != null)
                .OrderBy(t => t.GetCustomAttribute<NodeCategoryAttribute>().Category)
                .ThenBy(t => t.GetCustomAttribute<NodeNameAttribute>().Name);
            foreach (Type type in nodeTypes)
            {
                Console.WriteLine($"{type.GetCustomAttribute<NodeCategoryAttribute>().Category} / {type.GetCustomAttribute<NodeNameAttribute>().Name}");
                var node = (DSDropDownBase)Activator.CreateInstance(type);
                for (int i = 0; i < node.Items.Count; i++)
                {
                    node.SelectedIndex = i;
                    Console.WriteLine($"  {node.Items[i].Name} -> {Describe(Run(node))}");
                }
            }
        }

        /// <summary>
        /// Runs the node's output AST, as Dynamo's engine does when the graph runs, and gives what
        /// it assigns to the node's output; an output left unassigned reaches no downstream node.
        /// </summary>
        public static object Run(NodeModel node)
        {
            string output = node.GetAstIdentifierForOutputIndex(0).Name;
            var assignment = node.BuildOutputAst(new List<AssociativeNode>()).OfType<AssignmentNode>()
                .SingleOrDefault(a => a.Left.Name == output);
            if (assignment == null)
                throw new InvalidOperationException($"The output {output} is never assigned");
            return assignment.Evaluate();
        }

        /// <summary>
        /// One element a line, ids given in file order; blank lines and lines starting with # are
        /// skipped.
        /// </summary>
        public static Document ReadModel(string path)
        {
            var doc = new Document(Path.GetFileNameWithoutExtension(path));
            foreach (string line in File.ReadLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                string[] fields = line.Split('|');
                switch (fields[0])
                {
                    case "Workset":
                        doc.Add(new Workset(fields[1], WorksetKind.UserWorkset));
                        break;
                    case "Sheet":
                        doc.Add(new ViewSheet(fields[1], fields[2]));
                        break;
                    case "ViewFamilyType":
                        doc.Add(new ViewFamilyType(Enum.Parse<ViewFamily>(fields[1]), fields[2]));
                        break;
                    case "Link":
                        doc.Add(new RevitLinkInstance(fields[1], fields[2] == "" ? null : new Document(fields[2])));
                        break;
                    case "Zone":
                        doc.Add(new Zone(fields[1]));
                        break;
                    default:
                        throw new FormatException($"Unknown kind of element: {line}");
                }
            }
            return doc;
        }

        static string Describe(object result)
        {
            switch (result)
            {
                case null:
                    return "null";
                case Element element:
                    return $"{element.GetType().Name} #{element.Id.IntegerValue} {element.Name}";
                case Workset workset:
                    return $"Workset {workset.Name}";
                case Document document:
                    return $"Document {document.Title}";
                default:
                    return result.ToString();
            }
        }
    }
}
