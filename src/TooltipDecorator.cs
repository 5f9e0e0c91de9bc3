/*
 * Builds tooltip text for code model elements, with C# or VB keyword spelling selected by isVb.
 * Each Format method builds a prefix of access, kind or type text, uses the element name when that
 * prefix stays empty, and appends the doc comment after a blank line when it is non-empty. Code
 * model failures are caught and swallowed, leaving whatever prefix was built so far. docComment
 * must not be null, since its Length is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SyvoRix.VELSAZA.Common;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Text.Editor;

namespace SyvoRix.VELSAZA.CodeMap
{
	internal class TooltipDecorator
	{
		public string FormatAsClassKindTooltip(CodeElement ce, bool isVb, string additionalInfo, string docComment)
		{
			string kind = string.Empty;

			try
			{
				switch (ce.Kind)
				{
					case vsCMElement.vsCMElementClass:
						kind = "class ";
						break;
					case vsCMElement.vsCMElementEnum:
						kind = "enum ";
						break;
					case vsCMElement.vsCMElementStruct:
						kind = "struct ";
						break;
					case vsCMElement.vsCMElementModule:
						kind = "module ";
						break;
					case vsCMElement.vsCMElementInterface:
						kind = "interface ";
						break;
					case vsCMElement.vsCMElementDelegate:
						break;
				}

				// VB capitalizes the keyword, e.g. "class " becomes "Class ".
				if (isVb && kind != string.Empty)
					kind = char.ToUpper(kind[0]) + kind.Substring(1);

				// Delegates and unlisted kinds keep an empty kind, so no access is added and the
				// text starts with the name.
				if (kind != String.Empty)
				{
					CodeType type = null;
					try
					{
						type = ce as CodeType;
					}
					catch
					{
					}

					if (type != null)
					{
						string acc = string.Empty;

						// Other access values add nothing, leaving only the kind.
						switch (type.Access)
						{
							case vsCMAccess.vsCMAccessPrivate:
								acc = isVb ? "Private " : "private ";
								break;
							case vsCMAccess.vsCMAccessProtected:
								acc = isVb ? "Protected " : "protected ";
								break;
							case vsCMAccess.vsCMAccessProject:
								acc = isVb ? "Friend " : "internal ";
								break;
							case vsCMAccess.vsCMAccessPublic:
								acc = isVb ? "Public " : "public ";
								break;
						}

						if (acc != string.Empty)
							kind = acc + kind;
					}
				}
			}
			catch
			{
			}

			// E.g. a public C# class Foo with additionalInfo " : Bar" gives "public class Foo :
			// Bar".
			return kind + ce.Name + additionalInfo + (docComment.Length > 0 ? "\n\n" : "") + docComment;
		}

		public string FormatAsFunctionKindTooltip(CodeElement ce, bool isVb, string docComment)
		{
			string kind = string.Empty;

			try
			{
				switch (ce.Kind)
				{
					case vsCMElement.vsCMElementFunction:
						var func = ce as CodeFunction;
						if (ce != null)
						{
							// C# puts the return type before the parameter types; VB puts the
							// parameter types first.
							string type = _GetShortTypeOnly(func.get_Prototype((int)vsCMPrototype.vsCMPrototypeType), ce, isVb);
							string pr = func.get_Prototype((int)vsCMPrototype.vsCMPrototypeParamTypes);
							string accessName = _GetAccessName(func.Access, isVb);

							kind = accessName + (isVb ? pr + type : type + pr);
						}
						break;
					case vsCMElement.vsCMElementProperty:
						var prop = ce as CodeProperty;
						if (prop != null)
						{
							string type = _GetShortTypeOnly(prop.get_Prototype((int)vsCMPrototype.vsCMPrototypeType), ce, isVb);
							string accessName = _GetAccessName(prop.Access, isVb);

							// An indexer named "this" adds no name, leaving access plus type.
							kind = accessName + type + (ce.Name.Equals("this") ? "" : ce.Name);                            
						}
						break;
				}
			}
			catch
			{
			}

			if (kind != string.Empty)
				return kind + (docComment.Length > 0 ? "\n\n" : "") + docComment;

			return ce.Name + (docComment.Length > 0 ? "\n\n" : "") + docComment;
		}

		public string FormatAsVarKindTooltip(CodeElement ce, bool isVb, string docComment)
		{
			string kind = string.Empty;

			try
			{
				var variable = ce as CodeVariable;
				if (variable != null)
				{
					string type = variable.get_Prototype((int)vsCMPrototype.vsCMPrototypeType);

					string accessName = _GetAccessName(variable.Access, isVb);

					// VB variables get no access prefix, only the type prototype.
					kind = (isVb ? "" : accessName) + type;
				}
			}
			catch
			{
			}

			if (kind != string.Empty)
				return kind + (docComment.Length > 0 ? "\n\n" : "") + docComment;

			return ce.Name + (docComment.Length > 0 ? "\n\n" : "") + docComment;
		}

		#region helpers

		/// <summary>
		/// Only public and assembly-or-family access produce text; all other levels return empty,
		/// so those members show no modifier.
		/// </summary>
		private string _GetAccessName(vsCMAccess access, bool isVB)
		{
			switch (access)
			{
				case vsCMAccess.vsCMAccessPublic:
				case vsCMAccess.vsCMAccessAssemblyOrFamily:
					return isVB ? "Public " : "public ";
			}
			return string.Empty;
		}

		/// <summary>
		/// In C#, removes the member name from the end of the prototype, then strips the namespace
		/// before any '&lt;': "System.Collections.Generic.IEnumerable&lt;Foo&gt; Items" with name
		/// "Items" gives "IEnumerable&lt;Foo&gt; ".
		/// </summary>
		private string _GetShortTypeOnly(string longTypeWithCeName, CodeElement ce, bool isVb)
		{
			if (isVb == false)
			{
				string ceName = ce.Name.Equals("this") ? "" : ce.Name;

				// When the prototype does not end with a qualified name such as "IFoo.Bar", only
				// "Bar", the part after the last dot, is cut off.
				if (ceName.Length > 0 && longTypeWithCeName.EndsWith(ce.Name) == false) // for indexers 
				{
					int ind = ceName.LastIndexOf(".");
					if (ind != -1)
						ceName = ceName.Substring(ind + 1);
				}

				string type = longTypeWithCeName.Substring(0, longTypeWithCeName.Length - ceName.Length);

				// for generics there is: IEnumerable<Whatever> whatever
				// we want only remove namespace from: IEnumerable
				int indFirstAnglarBracket = type.IndexOf('<');
				Func<string, string> getShortOfString = x =>
				{
					int lastDot = x.LastIndexOf('.');
					if (lastDot == -1)
						return x;

					return x.Substring(lastDot + 1);
				};

				if (indFirstAnglarBracket == -1)
					return getShortOfString(type);					

				// so we want to exclude 'Whatever>' part, all is written as you see and shorten what is before
				return getShortOfString(type.Substring(0, indFirstAnglarBracket)) + type.Substring(indFirstAnglarBracket);
			}

			// In VB, the type is everything after the last ')', e.g. "a(b)c" gives "c"; no ')'
			// gives an empty string.
			int last = longTypeWithCeName.LastIndexOf(")");

			if (last >= 0 && last < longTypeWithCeName.Length)
				return longTypeWithCeName.Substring(last + 1);

			return string.Empty;
		}

		#endregion
	}	
}
