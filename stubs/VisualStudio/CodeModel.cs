// Stands in for Visual Studio: part of the plain host that loads x.doc on Linux (see README).
// The code model of a C# document, read with Roslyn from the editor's current text.
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace VisualStudio
{
    /// <summary>Stands for CodeElement.</summary>
    public class Element
    {
        public string FullName { get; set; }
    }

    public static class CodeModel
    {
        private static string _text;
        private static SyntaxTree _tree;

        /// <summary>The innermost declaration of the kind that holds the position, or null.</summary>
        public static Element Find(string text, int position, vsCMElement kind)
        {
            if (text != _text)
            {
                _tree = CSharpSyntaxTree.ParseText(text);
                _text = text;
            }

            SyntaxNode node = _tree.GetRoot().FindToken(position).Parent.AncestorsAndSelf().FirstOrDefault(n => n.Span.Contains(position) && Is(n, kind));
            if (node == null) return null;

            // The dotted name with namespace and enclosing types, e.g. x.doc.Connect.OnConnection.
            return new Element
            {
                FullName = string.Join(".", node.AncestorsAndSelf().Where(n => n == node || n is BaseTypeDeclarationSyntax || n is BaseNamespaceDeclarationSyntax).Reverse().Select(n => Name(n, position)))
            };
        }

        private static bool Is(SyntaxNode node, vsCMElement kind)
        {
            switch (kind)
            {
                case vsCMElement.vsCMElementFunction: return node is BaseMethodDeclarationSyntax;
                case vsCMElement.vsCMElementProperty: return node is PropertyDeclarationSyntax || node is IndexerDeclarationSyntax;
                case vsCMElement.vsCMElementVariable: return node is FieldDeclarationSyntax || node is EnumMemberDeclarationSyntax;
                case vsCMElement.vsCMElementEvent: return node is EventDeclarationSyntax || node is EventFieldDeclarationSyntax;
                case vsCMElement.vsCMElementClass: return node is ClassDeclarationSyntax;
                case vsCMElement.vsCMElementInterface: return node is InterfaceDeclarationSyntax;
                case vsCMElement.vsCMElementStruct: return node is StructDeclarationSyntax;
                case vsCMElement.vsCMElementEnum: return node is EnumDeclarationSyntax;
                default: return false;
            }
        }

        private static string Name(SyntaxNode node, int position)
        {
            switch (node)
            {
                case BaseNamespaceDeclarationSyntax ns: return ns.Name.ToString();
                // A generic type or method is named with its type parameters, e.g. Demo.Box<T>.Add.
                case BaseTypeDeclarationSyntax type: return type.Identifier.Text + (type as TypeDeclarationSyntax)?.TypeParameterList;
                case MethodDeclarationSyntax method: return method.Identifier.Text + method.TypeParameterList;
                case ConstructorDeclarationSyntax constructor: return constructor.Identifier.Text;
                case DestructorDeclarationSyntax destructor: return "~" + destructor.Identifier.Text;
                case OperatorDeclarationSyntax op: return "operator " + op.OperatorToken.Text;
                case ConversionOperatorDeclarationSyntax conversion: return "operator " + conversion.Type;
                case PropertyDeclarationSyntax property: return property.Identifier.Text;
                case IndexerDeclarationSyntax indexer: return "this";
                case EventDeclarationSyntax ev: return ev.Identifier.Text;
                case EnumMemberDeclarationSyntax member: return member.Identifier.Text;
                case BaseFieldDeclarationSyntax field:
                    // Of several fields declared together, the one at the position, else the first.
                    return (field.Declaration.Variables.FirstOrDefault(v => v.Span.Contains(position)) ?? field.Declaration.Variables[0]).Identifier.Text;
                default: return node.ToString();
            }
        }
    }
}
