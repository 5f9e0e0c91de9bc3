/*
 * Chooses icons, colours, sort keys and interface-implementation details for code map entries
 * built from Visual Studio code-model elements. The constructor copies display options from
 * LoadedOptions. FormatAsClassKind colours a type entry and may give it an icon.
 * FormatAsFunctionKind handles events, methods, properties and variables: it sets the sort-key
 * fields and public flag on the wrapped CodeMapItem, then builds the icon path. The nested
 * detectors classify a member as a constructor, an event handler or an interface implementation.
 * The interface detector passes its findings back through static properties, so they must be read
 * straight after its IsValid returns true.
 */
using System;
using System.Collections.Generic;
using SyvoRix.VELSAZA.Common;
using EnvDTE;
using EnvDTE80;

namespace SyvoRix.VELSAZA.CodeMap {
	/// <summary>
	/// Wraps one CodeMapItem and writes display data into it; an instance holds per-item interface
	/// results, so each item needs a fresh decorator.
	/// </summary>
	class CodeMapItemDecorator {

		CodeMapItem _item;

		/// <summary>
		/// Copied once from the options, so later option changes do not reach an existing
		/// decorator.
		/// </summary>
		bool _useContainerImages;
		/// <summary>
		/// Only the value 2 is tested: it lets non-public variables, constants and enum items get
		/// an icon; otherwise only public ones do.
		/// </summary>
		int _varsConstsAndEnumItems;
		bool _groupByItemScope;
		bool _groupByItemKind;

		public CodeMapItemDecorator(CodeMapItem item, LoadedOptions optionsData) {
			_item = item;
			_useContainerImages = optionsData.UseContainerImages;
			_varsConstsAndEnumItems = optionsData.VarsConstsAndEnumItems;
			_groupByItemKind = optionsData.GroupByItemKind;
			_groupByItemScope = optionsData.GroupByItemScope;

			// Must start empty because FormatAsFunctionKind adds "-implementor" to the icon name
			// whenever this is non-empty.
			InterfaceName = string.Empty;
		}

		/// <summary>
		/// Enums and structs share gray, interfaces are green, and every other kind, classes
		/// included, falls back to blue.
		/// </summary>
		public static CodeMapItem.Colors GetColor(CodeElement codeElement) {
			switch (codeElement.Kind) {
			case vsCMElement.vsCMElementEnum:
			case vsCMElement.vsCMElementStruct:
				return CodeMapItem.Colors.Gray;
			case vsCMElement.vsCMElementInterface:
				return CodeMapItem.Colors.Green;
			default:
				return CodeMapItem.Colors.Blue;
			}
		}

		/// <summary>
		/// Builds a relative icon path without touching any CodeMapItem. Type kinds return fixed
		/// icons; members build a name as base type, optional "-implementor", then an optional
		/// access suffix. A private method implementing an interface gives
		/// "img\\xmethod-implementor-private.ico". Any other kind returns an empty string.
		/// </summary>
		public static string GetImageSource(CodeElement codeElement) {
			var access = vsCMAccess.vsCMAccessDefault;
			bool noException = true;
			string type = string.Empty;
			bool interfaceImplementor = false;

			switch (codeElement.Kind) {
			case vsCMElement.vsCMElementClass:
				return "img\\class.ico";
			case vsCMElement.vsCMElementEnum:
				return "img\\enum.ico";
			case vsCMElement.vsCMElementInterface:
				return "img\\interface.ico";
			case vsCMElement.vsCMElementStruct:
				return "img\\struct.ico";
			case vsCMElement.vsCMElementEvent:
				CodeEvent codeEvent = null;
				try {
					// If the cast yields null, reading Access below throws, and the catch clears
					// noException so no access suffix is added.
					codeEvent = codeElement as CodeEvent;
				}
				catch {
					noException = false;
				}

				try {
					access = codeEvent.Access;
				}
				catch {
					noException = false;
				}

				type = "xevent";
				interfaceImplementor = InterfaceDetector.IsValid(codeElement);
				break;
			case vsCMElement.vsCMElementFunction:
				CodeFunction codeFunction = null;
				try {
					codeFunction = codeElement as CodeFunction;
				}
				catch {
					noException = false;
				}

				try {
					access = codeFunction.Access;
				}
				catch {
					noException = false;
				}

				// Constructors skip the interface check, so they never get the "-implementor"
				// suffix.
				if (ConstructorDetector.IsValid(codeElement)) {
					type = "xconstructor";
				}
				else {
					if (EventHandlerDetector.IsValid(codeFunction)) {
						type = "xmethod-eventhandler";
					}
					else {
						type = "xmethod";
					}

					interfaceImplementor = InterfaceDetector.IsValid(codeElement);
				}
				break;
			case vsCMElement.vsCMElementProperty:
				CodeProperty2 codeProperty = null;
				try {
					codeProperty = codeElement as CodeProperty2;
				}
				catch {
					noException = false;
				}

				try {
					access = codeProperty.Access;
				}
				catch {
					noException = false;
				}

				type = "xproperty";
				interfaceImplementor = InterfaceDetector.IsValid(codeElement);
				break;
			case vsCMElement.vsCMElementVariable:
				CodeVariable2 codeVariable = null;
				try {
					codeVariable = codeElement as CodeVariable2;
				}
				catch {
					noException = false;
				}

				try {
					access = codeVariable.Access;
				}
				catch {
					noException = false;
				}

				// A null codeVariable leaves type empty, so the method returns an empty string.
				if (codeVariable != null) {
					if (codeVariable.IsConstant) {
						CodeEnum enumDetectorCe = null;
						try {
							// A constant whose parent is an enum is an enum member, not a const
							// field.
							enumDetectorCe = codeVariable.Parent as CodeEnum;
						}
						catch { }

						if (enumDetectorCe != null) {
							type = "xenumitem";
						}
						else {
							type = "xconst";
						}
					}
					else {
						type = "xvar";
					}
				}
				break;
			default:
				noException = false;
				break;
			}

			if (type.Length == 0) {
				return string.Empty;
			}

			string miSource = string.Empty;
			// Event handlers keep their own icon even when they also implement an interface
			// member.
			if (interfaceImplementor && !type.Equals("xmethod-eventhandler")) {
				miSource = type + "-implementor";
			}
			else {
				miSource = type;
			}

			// The suffix is added only when the element was cast and its access read without
			// exceptions. Public and default access add nothing. Protected internal
			// (AssemblyOrFamily) is shown as internal.
			if (noException) {
				switch (access) {
				case vsCMAccess.vsCMAccessPublic:
				case vsCMAccess.vsCMAccessDefault:
					break;
				case vsCMAccess.vsCMAccessProject:
				case vsCMAccess.vsCMAccessAssemblyOrFamily:
					miSource += "-internal";
					break;
				case vsCMAccess.vsCMAccessPrivate:
					miSource += "-private";
					break;
				case vsCMAccess.vsCMAccessProtected:
				case vsCMAccess.vsCMAccessProjectOrProtected:
					miSource += "-protected";
					break;
				}
			}

			return "img\\" + miSource + ".ico";
		}

		/// <summary>
		/// The image is always made visible together with the source, so callers never set one
		/// without the other.
		/// </summary>
		private void _SetImage(string imageSource) {
			_item.ImageSource = imageSource;
			_item.ImageVisibility = "Visible";
		}

		/// <summary>
		/// theme selects the colour scheme, and i is used only by theme 4. With theme 4, i from 0
		/// to 3 picks blue, green, red or gray. Any other i leaves ClassTypeItemColor as it was.
		/// Theme 5 and any value outside 0–6 fall through to the kind-based GetColor.
		/// </summary>
		public void FormatAsClassKind(int i, int theme) {
			_item.IsClassType = true;

			switch (theme) {
			case 0:
				_item.ClassTypeItemColor = CodeMapItem.Colors.Gray;
				break;
			case 1:
				_item.ClassTypeItemColor = CodeMapItem.Colors.Red;
				break;
			case 2:
				_item.ClassTypeItemColor = CodeMapItem.Colors.Green;
				break;
			case 3:
				_item.ClassTypeItemColor = CodeMapItem.Colors.Blue;
				break;
			case 4:
				switch (i) {
				case 0:
					_item.ClassTypeItemColor = CodeMapItem.Colors.Blue;
					break;
				case 1:
					_item.ClassTypeItemColor = CodeMapItem.Colors.Green;
					break;
				case 2:
					_item.ClassTypeItemColor = CodeMapItem.Colors.Red;
					break;
				case 3:
					_item.ClassTypeItemColor = CodeMapItem.Colors.Gray;
					break;
				}
				break;
			case 6:
				_item.ClassTypeItemColor = CodeMapItem.Colors.Dark;
				break;
			default:
				_item.ClassTypeItemColor = GetColor(_item.CodeElement);
				break;
			}

			// GetImageSource returns an empty string for kinds it does not handle; in that case
			// the item's image is left untouched.
			if (_useContainerImages) {
				string imgSource = GetImageSource(_item.CodeElement);
				if (imgSource != string.Empty) {
					_SetImage(imgSource);
				}
			}
		}

		/// <summary>
		/// Returns true only when a type was chosen and every cast and Access read succeeded. With
		/// grouping by kind on, the sort keys are: constructor "a" (scope "b"), event "b", property
		/// "c", method "d", event handler "e", const "5", variable "6". Enum items get no kind key.
		/// </summary>
		public bool FormatAsFunctionKind() {
			var access = vsCMAccess.vsCMAccessDefault;
			bool noException = true;
			string type = string.Empty;

			switch (_item.CodeElement.Kind) {
			case vsCMElement.vsCMElementEvent:
				CodeEvent codeEvent = null;
				try {
					codeEvent = _item.CodeElement as CodeEvent;
				}
				catch {
					noException = false;
				}
				try {
					access = codeEvent.Access;
				}
				catch {
					noException = false;
				}
				if (codeEvent != null) {
					// Protected internal (AssemblyOrFamily) counts as public here, as well as
					// Public itself.
					if ((access == vsCMAccess.vsCMAccessAssemblyOrFamily) || (access == vsCMAccess.vsCMAccessPublic)) {
						_item.IsPublic = true;
					}
				}
				type = "xevent";
				if (_groupByItemKind) {
					_item.SortKeyField_Kind = "b";
				}

				// The detector reports through static properties, which are copied at once because
				// the next IsValid call overwrites them.
				if (InterfaceDetector.IsValid(_item.CodeElement)) {
					InterfaceName = InterfaceDetector.InterfaceName;
					ImplementedMemberName = InterfaceDetector.ImplementedMemberName;
					ExplicitImplementation = InterfaceDetector.ExplicitImplementation;
				}

				break;
			case vsCMElement.vsCMElementFunction:
				CodeFunction codeFunction = null;
				try {
					codeFunction = _item.CodeElement as CodeFunction;
				}
				catch {
					noException = false;
				}
				try {
					access = codeFunction.Access;
				}
				catch {
					noException = false;
				}
				// Constructors are never checked against interfaces, so InterfaceName stays empty
				// for them.
				if (ConstructorDetector.IsValid(_item.CodeElement)) {
					type = "xconstructor";
					if (_groupByItemKind) {
						_item.SortKeyField_Kind = "a";
						_item.SortKeyField_Scope = "b";
					}
				}
				else {
					if (EventHandlerDetector.IsValid(codeFunction)) {
						type = "xmethod-eventhandler";
						if (_groupByItemKind) {
							_item.SortKeyField_Kind = "e";
						}
					}
					else {
						type = "xmethod";
						if (_groupByItemKind) {
							_item.SortKeyField_Kind = "d";
						}
					}
					if (InterfaceDetector.IsValid(_item.CodeElement)) {
						InterfaceName = InterfaceDetector.InterfaceName;
						ImplementedMemberName = InterfaceDetector.ImplementedMemberName;
						ExplicitImplementation = InterfaceDetector.ExplicitImplementation;
					}
				}
				if (codeFunction != null) {
					if ((access == vsCMAccess.vsCMAccessAssemblyOrFamily) || (access == vsCMAccess.vsCMAccessPublic)) {
						_item.IsPublic = true;
					}
				}
				break;
			case vsCMElement.vsCMElementProperty:
				CodeProperty2 codeProperty = null;
				try {
					codeProperty = _item.CodeElement as CodeProperty2;
				}
				catch {
					noException = false;
				}
				try {
					access = codeProperty.Access;
				}
				catch {
					noException = false;
				}
				if (codeProperty != null) {
					if ((access == vsCMAccess.vsCMAccessAssemblyOrFamily) || (access == vsCMAccess.vsCMAccessPublic)) {
						_item.IsPublic = true;
					}
				}
				type = "xproperty";
				if (_groupByItemKind) {
					_item.SortKeyField_Kind = "c";
				}

				if (InterfaceDetector.IsValid(_item.CodeElement)) {
					InterfaceName = InterfaceDetector.InterfaceName;
					ImplementedMemberName = InterfaceDetector.ImplementedMemberName;
					ExplicitImplementation = InterfaceDetector.ExplicitImplementation;
				}
				break;
			case vsCMElement.vsCMElementVariable:
				CodeVariable2 codeVariable = null;
				try {
					codeVariable = _item.CodeElement as CodeVariable2;
				}
				catch {
					noException = false;
				}
				try {
					access = codeVariable.Access;
				}
				catch {
					noException = false;
				}
				if (codeVariable != null) {
					if ((access == vsCMAccess.vsCMAccessAssemblyOrFamily) || (access == vsCMAccess.vsCMAccessPublic)) {
						_item.IsPublic = true;
					}
				}
				// Non-public variables are classified only when the option value is 2. Otherwise
				// type stays empty and the method returns false before any image is set.
				if (_varsConstsAndEnumItems == 2 || _item.IsPublic) {
					if (codeVariable == null) {
						break;
					}
					if (codeVariable.IsConstant) {
						CodeEnum enumDetectorCe = null;
						try {
							enumDetectorCe = codeVariable.Parent as CodeEnum;
						}
						catch { }
						if (enumDetectorCe != null) {
							type = "xenumitem";
							break;
						}

						type = "xconst";
						if (!_groupByItemKind) {
							break;
						}
						_item.SortKeyField_Kind = "5";
						break;
					}
					type = "xvar";
					if (!_groupByItemKind) {
						break;
					}
					_item.SortKeyField_Kind = "6";
					break;
				}
				if (!_item.IsPublic) {
					noException = false;
				}
				break;
			default:
				noException = false;
				break;
			}

			if (type.Length == 0) {
				return false;
			}

			string miSource = string.Empty;
			// Reads the interface result stored above on this instance, not the detector's static
			// fields.
			if (InterfaceName.Length > 0 && !type.Equals("xmethod-eventhandler")) {
				miSource = type + "-implementor";
			}
			else {
				miSource = type;
			}

			if (noException) {
				switch (access) {
				case vsCMAccess.vsCMAccessPublic:
				case vsCMAccess.vsCMAccessDefault:
					break;
				case vsCMAccess.vsCMAccessProject:
				case vsCMAccess.vsCMAccessAssemblyOrFamily:
					miSource += "-internal";
					break;
				case vsCMAccess.vsCMAccessPrivate:
					miSource += "-private";
					break;
				case vsCMAccess.vsCMAccessProtected:
				case vsCMAccess.vsCMAccessProjectOrProtected:
					miSource += "-protected";
					break;
				}
			}
			// Reached only with a non-empty type, so an icon is always set when the method gets
			// this far.
			_SetImage("img\\" + miSource + ".ico");

			return noException;
		}

		public string InterfaceName { get; set; }

		public string ImplementedMemberName { get; set; }

		public bool ExplicitImplementation { get; set; }

		#region Nested type: ConstructorDetector

		/// <summary>
		/// Matches only code functions whose FunctionKind is constructor; any other element,
		/// including a failed cast, gives false.
		/// </summary>
		class ConstructorDetector {

			public static bool IsValid(CodeElement ce) {
				var cfce = ce as CodeFunction;
				return cfce != null && cfce.FunctionKind == vsCMFunction.vsCMFunctionConstructor;
			}
		}

		#endregion

		#region Nested type: EventHandlerDetector

		class EventHandlerDetector {

			/// <summary>
			/// Accepts exactly two parameters: the first of type System.Object, the second
			/// System.EventArgs or a type derived from it. EnvDTE collections are 1-based, so
			/// Item(1) is the first parameter.
			/// </summary>
			public static bool IsValid(CodeFunction cf) {
				if (cf.Parameters.Count != 2) {
					return false;
				}

				CodeParameter firstParam = cf.Parameters.Item(1) as CodeParameter;
				if (firstParam == null || firstParam.Type == null || firstParam.Type.AsFullName == null) {
					return false;
				}

				if (!firstParam.Type.AsFullName.Equals("System.Object")) {
					return false;
				}

				CodeParameter secondParam = cf.Parameters.Item(2) as CodeParameter;
				if (secondParam == null || secondParam.Type == null || secondParam.Type.AsFullName == null) {
					return false;
				}

				if (secondParam.Type.AsFullName.Equals("System.EventArgs")) {
					return true;
				}

				CodeType argsType = null;
				try {
					// Resolving the parameter's CodeType can throw for types the code model cannot
					// load; that case is treated as not an event handler.
					argsType = secondParam.Type.CodeType;
				}
				catch { }

				if (argsType == null || argsType.Bases == null) {
					return false;
				}

				foreach (CodeElement ce in argsType.Bases) {
					if (_IsSystemEventArgsDescendant(ce)) {
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Walks the base-type graph depth first and stops at the first base whose full name is
			/// System.EventArgs.
			/// </summary>
			static bool _IsSystemEventArgsDescendant(CodeElement ce) {
				if (ce.FullName.Equals("System.EventArgs")) {
					return true;
				}

				var cType = ce as CodeType;
				if (cType == null) {
					return false;
				}

				foreach (CodeElement cte in cType.Bases) {
					if (_IsSystemEventArgsDescendant(cte)) {
						return true;
					}
				}
				return false;
			}
		}

		#endregion

		#region Nested type: InterfaceDetector

		/// <summary>
		/// Holds its results in static properties and a static member-name cache, so calls share
		/// state across all decorators.
		/// </summary>
		class InterfaceDetector {
			public static string InterfaceName { get; set; }
			public static string ImplementedMemberName { get; set; }
			public static bool ExplicitImplementation { get; set; }

			/// <summary>
			/// Maps an interface's full name to the set of its member names; it is built lazily and
			/// is filled only for external interfaces with more than two members.
			/// </summary>
			static Dictionary<string, HashSet<string>> _cache;


			/// <summary>
			/// Returns false unless the element's parent collection belongs to a class with at
			/// least one implemented interface. C# functions, properties and events are matched by
			/// name; VB functions and properties are matched by parsing the Implements clause in
			/// their header text. Any exception is passed to Xout.LogExc and gives false.
			/// </summary>
			public static bool IsValid(CodeElement ce) {
				try {
					var codeClassInfo = ce.Collection.Parent as CodeClass;
					try {
						if (codeClassInfo == null || codeClassInfo.ImplementedInterfaces.Count == 0) {
							return false;
						}
					}
					catch {
						return false;
					}

					// Handles C# names. "IEnumerable<T>.GetEnumerator" is explicit: the interface
					// part is cut at the first '.' and trimmed at '<' to "IEnumerable", leaving
					// member "GetEnumerator". A plain name searches every implemented interface
					// and its bases, and records the interface that declares the member.
					Func<string, CodeElements, bool> matchMethodAndProperty = (codeElementName, parameters) => {
						var doInd = codeElementName.IndexOf('.');

						// see if this is an explicit interface implementation
						if (doInd > -1) {
							var interfaceName = codeElementName.Substring(0, doInd);

							// trim off any generics bits
							var genericsInd = interfaceName.IndexOf('<');
							if (genericsInd > -1) {
								interfaceName = interfaceName.Substring(0, genericsInd);
							}

							var memberName = codeElementName.Substring(doInd + 1);
							var returnedInterfaceEntry = _FindInterfaceByName(codeClassInfo.ImplementedInterfaces, interfaceName);
							if (returnedInterfaceEntry == null) {
								return false;
							}

							if (_FindMemberInInterface(returnedInterfaceEntry, memberName, parameters)) {
								InterfaceName = interfaceName;
								ImplementedMemberName = memberName;
								ExplicitImplementation = true;
								return true;
							}
						}
						// otherwise, loop through implemented interfaces, and members in each interface, and see if we get a match
						else {
							foreach (CodeElement ci in codeClassInfo.ImplementedInterfaces) {
								var cie = ci as CodeInterface;
								if (cie != null) {
									var callerInterfaceName = _FindMemberInInterfaceAndBases(cie, codeElementName, parameters);
									if (callerInterfaceName.Length > 0) {
										InterfaceName = callerInterfaceName;
										ExplicitImplementation = false;
										ImplementedMemberName = codeElementName;
										return true;
									}
								}
							}
						}

						return false;
					};

					// Handles VB headers. Line continuations, line breaks and tabs become spaces,
					// then the word after " Implements " is split on its last dots. "Implements
					// Ns.IFoo.Bar" gives member "Bar" and interface "IFoo". Only the first
					// Implements clause is read.
					Func<TextPoint, TextPoint, bool> matchEvent = (startPoint, endPoint) => {
						EditPoint ep = startPoint.CreateEditPoint();

						string code = ep.GetText(endPoint);
						code = code.Replace(" _\r\n", " ");
						code = code.Replace("\r\n", " ");
						code = code.Replace("\t", " ");

						// look for " Implements "
						string implementsString = " Implements ";
						int impLoc = code.IndexOf(implementsString);
						if (impLoc >= 0) {
							int implementorLoc = impLoc + implementsString.Length;
							string rest;

							// see if there is a space (included in " Handles " to resolve conflicts with an interface named Handles)
							int spaceLoc = code.IndexOf(' ', implementorLoc);
							if (spaceLoc >= 0) {
								rest = code.Substring(implementorLoc, spaceLoc - implementorLoc);
							}
							else {
								rest = code.Substring(implementorLoc);
							}

							// find last '.'
							int periodLoc = rest.LastIndexOf('.');

							// if found
							if (periodLoc >= 0) {
								ImplementedMemberName = rest.Substring(periodLoc + 1);
								ExplicitImplementation = false;
								rest = rest.Substring(0, periodLoc);

								// find next last '.'
								periodLoc = rest.LastIndexOf('.');

								// if found
								if (periodLoc >= 0) {
									InterfaceName = rest.Substring(periodLoc + 1);
								}
								else {
									InterfaceName = rest;
								}

								return true;
							}
						}

						return false;
					};

					// The branch is picked by the element's language identifier, as the existing
					// comments mark. VB events are not checked at all.
					var cf2 = ce as CodeFunction2;
					if (cf2 != null) {
						// C#
						if (ce.Language == "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") {
							if (matchMethodAndProperty.Invoke(cf2.Name, cf2.Parameters)) {
								return true;
							}
						}
						// VB
						else if (ce.Language == "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}") {
							if (matchEvent.Invoke(cf2.StartPoint, cf2.GetEndPoint(vsCMPart.vsCMPartHeader))) {
								return true;
							}
						}
					}
					else {
						var cp = ce as CodeProperty2;
						if (cp != null) {
							// C#
							if (ce.Language == "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") {
								if (matchMethodAndProperty.Invoke(cp.Name, null)) {
									return true;
								}
							}
							// VB
							else if (ce.Language == "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}") {
								// VB properties
								if (matchEvent.Invoke(cp.StartPoint, cp.GetStartPoint(vsCMPart.vsCMPartNavigate))) {
									return true;
								}
							}
						}
						else {
							var ceve = ce as CodeEvent;
							if (ceve != null) {
								if (ce.Language == "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") {
									if (matchMethodAndProperty.Invoke(ceve.Name, null)) {
										return true;
									}
								}
							}
						}
					}
				}
				catch(Exception ex) {
					Xout.LogExc(ex);
				}

				return false;
			}

			/// <summary>
			/// Checks every directly listed interface before recursing into any interface's bases,
			/// so a direct match wins over an inherited one.
			/// </summary>
			static CodeInterface _FindInterfaceByName(CodeElements interfaces, string interfaceName) {
				// we look at all interfaces first
				foreach (CodeElement ce in interfaces) {
					var ci = ce as CodeInterface;
					if (ci != null) {
						if (ci.Name == interfaceName) {
							return ci;
						}
					}
				}

				// then we look at base interfaces of these interfaces
				foreach (CodeElement ce in interfaces) {
					var ci = ce as CodeInterface;
					if (ci != null) {
						var ci2 = _FindInterfaceByName(ci.Bases, interfaceName);
						if (ci2 != null) {
							return ci2;
						}
					}
				}

				// and we're done
				return null;
			}

			/// <summary>
			/// Searches depth first and returns the name of the interface that declares the member,
			/// which may be a base of the one the class lists; an empty string means no match.
			/// </summary>
			static string _FindMemberInInterfaceAndBases(CodeInterface ci, string name, CodeElements parameters) {
				if (_FindMemberInInterface(ci, name, parameters)) {
					return ci.Name;
				}

				// then we look at bases of this interface
				foreach (CodeElement ce in ci.Bases) {
					var ci2 = ce as CodeInterface;
					if (ci2 != null) {
						var r = _FindMemberInInterfaceAndBases(ci2, name, parameters);
						if (r.Length > 0) {
							return r;
						}
					}
				}

				// and we're done
				return string.Empty;
			}

			/// <summary>
			/// A function member matches only if its parameter types match by position. A property
			/// or any other member with the same name matches on name alone.
			/// </summary>
			static bool _FindMemberInInterface(CodeInterface ci, string name, CodeElements parameters) {
				// For external interfaces with more than two members, the cached name set lets a
				// miss return at once without scanning the members again.
				if (ci.Members.Count > 2 && ci.InfoLocation == vsCMInfoLocation.vsCMInfoLocationExternal) {
					HashSet<string> interfaceMembers = null;
					Action cache = () => {
						interfaceMembers = new HashSet<string>();
						foreach (CodeElement ce in ci.Members) {
							if (!interfaceMembers.Contains(ce.Name)) {
								interfaceMembers.Add(ce.Name);
							}
						}

						_cache.Add(ci.FullName, interfaceMembers);
					};

					if (_cache == null) {
						_cache = new Dictionary<string, HashSet<string>>();
						cache.Invoke();
					}
					else if (_cache.TryGetValue(ci.FullName, out interfaceMembers)) {
						if (!interfaceMembers.Contains(name)) {
							return false;
						}
					}
					else {
						cache.Invoke();
					}
				}

				// Compares parameter lists by count, then by each parameter's full type name in
				// order; two empty lists match.
				Func<CodeElements, CodeElements, bool> matchParameters = (parameters1, parameters2) => {
					if (parameters1.Count == parameters2.Count) {
						if (parameters1.Count == 0) {
							return true;
						}

						// this is THE BEST way to compare these things out of all I've tried, including List<>
						CodeParameter2[] array1 = new CodeParameter2[parameters1.Count];
						CodeParameter2[] array2 = new CodeParameter2[parameters2.Count];
						int ind = 0;
						foreach (CodeElement ce in parameters1) {
							array1[ind++] = ce as CodeParameter2;
						}
						ind = 0;
						foreach (CodeElement ce in parameters2) {
							array2[ind++] = ce as CodeParameter2;
						}

						var match = false;
						ind = 0;
						for (; ind < parameters1.Count; ind++) {
							match = array1[ind].Type.AsFullName == array2[ind].Type.AsFullName;
							if (!match) {
								break;
							}
						}
						if (match) {
							return true;
						}
					}

					return false;
				};

				// Overloads with the same name are skipped until one has matching parameters.
				foreach (CodeElement ce in ci.Members) {
					if (ce.Name == name) {
						var cf2 = ce as CodeFunction2;
						if (cf2 != null) {
							if (!matchParameters.Invoke(parameters, cf2.Parameters)) {
								continue;
							}
							return true;
						}

						var cp = ce as CodeProperty;
						if (cp != null) {
							return true;
						}

						if (ce != null) {
							return true;
						}
					}
				}
				return false;
			}
		}

		#endregion

	}

}
