// Stand-in for the Visual Studio .NET IDE: the code model of a C# project, built with Roslyn from
// the project's sources: namespaces, classes and methods with their files and the lines where
// their bodies start.
using System;
using System.Collections;
using System.IO;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DevEnv
{
	public interface ICodeClassElement : EnvDTE.CodeElement, EnvDTE.CodeClass {}
	public interface ICodeNamespaceElement : EnvDTE.CodeElement, EnvDTE.CodeNamespace {}

	public class CodeModel
	{
		public CodeModel(DTE dte, string language, string[] files)
		{
			Language = language;
			CodeElements = new CodeElements();
			foreach(string file in files)
			{
				SyntaxTree tree = CSharpSyntaxTree.ParseText(File.ReadAllText(file));
				CodeElements.AddMembers(((CompilationUnitSyntax)tree.GetRoot()).Members, string.Empty, new ProjectItem(dte, file));
			}
		}

		public string Language { get; private set; }
		public CodeElements CodeElements { get; private set; }
	}

	public class CodeElements : IEnumerable
	{
		private ArrayList _elements = new ArrayList();

		/// <summary>
		/// Keeps only namespaces, classes and methods; unlike the Visual Studio code model,
		/// structs, interfaces, properties and fields are left out.
		/// </summary>
		internal void AddMembers(SyntaxList<MemberDeclarationSyntax> members, string prefix, ProjectItem item)
		{
			foreach(MemberDeclarationSyntax member in members)
			{
				BaseNamespaceDeclarationSyntax space = member as BaseNamespaceDeclarationSyntax;
				ClassDeclarationSyntax type = member as ClassDeclarationSyntax;
				MethodDeclarationSyntax method = member as MethodDeclarationSyntax;
				if(null != space)
				{
					Add(space.Name.ToString(), prefix, vsCMElement.vsCMElementNamespace, item, member, space is NamespaceDeclarationSyntax ? ((NamespaceDeclarationSyntax)space).OpenBraceToken : space.Name.GetLastToken())
						.Members.AddMembers(space.Members, prefix + space.Name + ".", item);
				}
				else if(null != type)
				{
					Add(type.Identifier.Text, prefix, vsCMElement.vsCMElementClass, item, member, type.OpenBraceToken)
						.Members.AddMembers(type.Members, prefix + type.Identifier.Text + ".", item);
				}
				else if(null != method)
				{
					Add(method.Identifier.Text, prefix, vsCMElement.vsCMElementFunction, item, member,
						null != method.Body ? method.Body.OpenBraceToken : method.Identifier);
				}
			}
		}

		/// <summary>
		/// An element whose body starts on the line after its opening brace.
		/// </summary>
		private CodeElement Add(string name, string prefix, vsCMElement kind, ProjectItem item, SyntaxNode node, SyntaxToken brace)
		{
			int line = node.SyntaxTree.GetLineSpan(brace.Span).StartLinePosition.Line + 2;
			CodeElement element = new CodeElement(name, prefix + name, kind, item, line);
			_elements.Add(element);
			return element;
		}

		public IEnumerator GetEnumerator()
		{
			return _elements.GetEnumerator();
		}
	}

	public class CodeElement : IStandIn
	{
		private int _line;

		public CodeElement(string name, string fullName, vsCMElement kind, ProjectItem item, int line)
		{
			Name = name;
			FullName = fullName;
			Kind = kind;
			ProjectItem = item;
			Members = new CodeElements();
			_line = line;
		}

		public Type Interface
		{
			get
			{
				return vsCMElement.vsCMElementClass == Kind ? typeof(ICodeClassElement)
					: vsCMElement.vsCMElementNamespace == Kind ? typeof(ICodeNamespaceElement) : typeof(EnvDTE.CodeElement);
			}
		}

		public string Name { get; private set; }
		public string FullName { get; private set; }
		public vsCMElement Kind { get; private set; }
		public ProjectItem ProjectItem { get; private set; }
		public CodeElements Members { get; private set; }

		/// <summary>
		/// Part is ignored: each part gives the line set in Add, whereas EnvDTE gives the start of
		/// the part asked for.
		/// </summary>
		public TextPoint GetStartPoint(vsCMPart Part)
		{
			return new TextPoint(_line);
		}
	}

	public class ProjectItem
	{
		private DTE _dte;
		private string _fileName;

		public ProjectItem(DTE dte, string fileName)
		{
			_dte = dte;
			_fileName = fileName;
		}

		/// <summary>
		/// The index is ignored: every index gives the one file.
		/// </summary>
		public string get_FileNames(short index)
		{
			return _fileName;
		}

		public Window Open(string ViewKind)
		{
			return _dte.ItemOperations.OpenFile(_fileName, ViewKind);
		}
	}
}
