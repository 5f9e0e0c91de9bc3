using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using SyvoRix.VELSAZA.Common;
using SyvoRix.VELSAZA.CodeMap.Workbench;


namespace SyvoRix.VELSAZA.CodeMap
{
	#region CodeMapItem class (and nested Colors enum)
	/// <summary>
	/// Represents an item in the tree in the codemap docket window.
	/// </summary>
	public class CodeMapItem :
		Notifier
	{
		#region public
		#region Enums
		/// <summary>
		/// Colors.
		/// </summary>
		public enum Colors
		{
			/// <summary>Gray</summary>
			Gray,
			/// <summary>Red</summary>
			Red,
			/// <summary>Green</summary>
			Green,
			/// <summary>Blue</summary>
			Blue,
			/// <summary>Dark</summary>
			Dark
		}
		#endregion

		#region Properties
		/// <summary>
		/// OK.
		/// </summary>
		public Colors ClassTypeItemColor
		{
			get { return _classTypeItemColor; }
			set
			{
				_classTypeItemColor = value;
				OnPropertyChanged("ClassTypeItemColor");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public double TitleScaleX
		{
			get { return _titleScaleX; }
			set
			{
				_titleScaleX = value;
				OnPropertyChanged("TitleScaleX");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public double TitleScaleY
		{
			get { return _titleScaleY; }
			set
			{
				_titleScaleY = value;
				OnPropertyChanged("TitleScaleY");
			}
		}

		/// <summary>
		/// Supports changing the treeview item text on the fly.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				OnPropertyChanged("Text");
				// Setting Text also overwrites DisplayText, so any custom display text must be set
				// after Text.
				DisplayText = value;

				// need to update Sort Key
				UpdateSortKey();
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string DisplayText
		{
			get { return _displayText; }
			set
			{
				_displayText = value;
				OnPropertyChanged("DisplayText");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string Id
		{
			get
			{
				// Id is computed on first read and cached. While CodeElement is null, Id stays
				// empty and is retried on the next read. Classes use FullName alone. Other
				// elements append "#" plus the parameter-type prototype, but only when the
				// function has more than one overload. For example, a non-overloaded method
				// "NS.C.M" gets "NS.C.M#". A failing Overloads lookup counts as one overload, so
				// no prototype is added.
				if (0 == _id.Length)
				{
					if (this.CodeElement != null)
					{
						if (this.IsClassType)
						{
							// within a class namespace, the full name is unique
							_id = this.CodeElement.FullName;
						}
						else
						{
							string strPrototype = string.Empty;
							// type checking/overloading only
							if (vsCMElement.vsCMElementFunction == this.CodeElement.Kind)
							{
								CodeFunction2 cf2 = this.CodeElement as CodeFunction2;
								if (cf2 != null)
								{
									int iOverloads = 1;
									try
									{
										// have to test Count to see if overloads are relevant
										iOverloads = cf2.Overloads.Count;
									}
									catch
									{
										// swallow
										// bugs in automation
									}
									if (1 < iOverloads)
									{
										strPrototype = cf2.get_Prototype((int) vsCMPrototype.vsCMPrototypeParamTypes);
									}
								}
							}
							_id = this.CodeElement.FullName + "#" + strPrototype;
						}
					}
				}
				return _id;
			}
		}

		/// <summary>
		/// Returns tooltip text that does not wrap.
		/// </summary>
		public string ToolTipBase
		{
			get { return this.Text; }
		}

		/// <summary>
		/// Returns tooltip text that may wrap.
		/// </summary>
		public string ToolTipComplete
		{
			get
			{
				// The tooltip is built once and cached, so later changes to Text, Items or doc
				// comments do not refresh it. Branch order matters: the region, interface and
				// workbench flags win over the code element kind.
				if (0 == _toolTipComplete.Length)
				{
					if (this.IsRegion)
					{
						#region Add a list of the children
						// show children in the region
						string csvChildren = "region '" + this.Text + "'\n";
						foreach (CodeMapItem cmi in this.Items)
						{
							csvChildren += "\n   " + cmi.DisplayText;
						}
						_toolTipComplete = csvChildren;
						#endregion
					}
					else if (this.IsImplementedInterface)
					{
						_toolTipComplete = this.DisplayText + " interface implementation";
					}
					else if (this.IsWorkbenchItem)
					{
						_toolTipComplete = "In " + this.WorkbenchItemPath;
					}
					else if (this.IsWorkbenchContainer)
					{
						_toolTipComplete = "Hosts solution-wide shortcuts to Code Map items";
					}
					else if (this.CodeElement != null)
					{
						if ((vsCMElement.vsCMElementFunction == this.CodeElement.Kind) || (vsCMElement.vsCMElementProperty == this.CodeElement.Kind))
						{
							string strDocComment = string.Empty;

							if (_showDocComments)
							{
								// documentation comments for functions and properties
								if (vsCMElement.vsCMElementFunction == this.CodeElement.Kind)
								{
									CodeFunction2 cf2 = this.CodeElement as CodeFunction2;
									if (cf2 != null)
									{
										strDocComment = cf2.DocComment;
									}
								}
								else
								{
									CodeProperty2 cp2 = this.CodeElement as CodeProperty2;
									if (cp2 != null)
									{
										strDocComment = cp2.DocComment;
									}
								}
							}

							bool bVB = CodeModelLanguageConstants.vsCMLanguageVB == this.CodeElement.Language;
							strDocComment = _StripGenericDocCommentTags(strDocComment, bVB);
							// AdditionalTitleInfo not required for Functions
							_toolTipComplete = (new TooltipDecorator()).FormatAsFunctionKindTooltip(this.CodeElement, bVB, strDocComment);
						}
						else if (this.IsClassType)
						{
							string strDocComment = string.Empty;

							if (_showDocComments)
							{
								CodeClass2 cc2 = this.CodeElement as CodeClass2;
								if (cc2 != null)
								{
									strDocComment = cc2.DocComment;
								}
							}

							bool bVB = CodeModelLanguageConstants.vsCMLanguageVB == this.CodeElement.Language;
							strDocComment = _StripGenericDocCommentTags(strDocComment, bVB);
							_toolTipComplete = (new TooltipDecorator()).FormatAsClassKindTooltip(this.CodeElement, bVB, this.AdditionalTitleInfo, strDocComment);
						}
						else if (vsCMElement.vsCMElementVariable == this.CodeElement.Kind)
						{
							string strDocComment = string.Empty;

							if (_showDocComments)
							{
								CodeVariable2 cv2 = this.CodeElement as CodeVariable2;
								if (cv2 != null)
								{
									strDocComment = cv2.DocComment;
								}
							}

							bool bVB = CodeModelLanguageConstants.vsCMLanguageVB == this.CodeElement.Language;
							strDocComment = _StripGenericDocCommentTags(strDocComment, bVB);
							// AdditionalTitleInfo not required for Variables
							_toolTipComplete = (new TooltipDecorator()).FormatAsVarKindTooltip(this.CodeElement, bVB, strDocComment);
						}
						else
						{
							_toolTipComplete = this.Text;
						}
					}
					else
					{
						// no code element: the text is enough
						_toolTipComplete = this.Text;
					}
				}
				return _toolTipComplete;
			}
		}
		/// <summary>
		/// Returns empty whenever doc comments are off or the input is null or empty. For non-VB
		/// input, the first 5 and last 6 characters are cut, which are the lengths of "&lt;doc&gt;"
		/// and "&lt;/doc&gt;". For example, "&lt;doc&gt; &lt;summary&gt;x&lt;/summary&gt;
		/// &lt;/doc&gt;" becomes "&lt;summary&gt;x&lt;/summary&gt;". Input too short for a cut
		/// throws inside the try. If only the second cut fails, the leading cut already made is
		/// kept. VB input is returned as is.
		/// </summary>
		private string _StripGenericDocCommentTags(string input, bool isVB)
		{
			if (!_showDocComments || input == null || input.Length == 0)
			{
				return string.Empty;
			}
			string s = input;

			if (!isVB)
			{
				try
				{
					// remove leading <doc>
					s = s.Substring(5).TrimStart();
					// remove trailing </doc>
					s = s.Substring(0, s.Length - 6).TrimEnd();
				}
				catch
				{
					// swallow
					// might be  custom DocComment, or there was an error above
				}
			}
			return s;
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string AdditionalTitleInfo
		{
			get { return _additionalTitleInfo; }
			set
			{
				_additionalTitleInfo = value;
				OnPropertyChanged("AdditionalTitleInfo");
			}
		}

		/// <summary>
		/// Format: _scope_kind_text or _ZZnnnnnnnnnn (prefix then 10-character offset padded with zeros).
		/// </summary>
		public string SortKey
		{
			get { return _sortKey; }
			set
			{
				_sortKey = value;
				OnPropertyChanged("SortKey");
			}
		}

		/// <summary>
		/// May be 'y' (default), 'a', 'b' or 'z'.
		/// </summary>
		public string SortKeyField_Scope
		{
			get { return _sortKeyField_Scope; }
			set
			{
				_sortKeyField_Scope = value;
				// Offset keys do not use the scope field, so the key is rebuilt only in by-name
				// mode.
				if (OptionsManager.SortKind.ByName == _sortKind)
				{
					UpdateSortKey();
				}
			}
		}

		/// <summary>
		/// May be '0' (default) or '5' (region).
		/// </summary>
		public string SortKeyField_Kind
		{
			get { return _sortKeyField_Kind; }
			set
			{
				_sortKeyField_Kind = value;
				if (OptionsManager.SortKind.ByName == _sortKind)
				{
					UpdateSortKey();
				}
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public ITrackingPoint TrackingPoint
		{
			get { return _trackingPoint; }
			set
			{
				// Setting TrackingPoint always rebuilds the key, since the offset key depends on
				// it.
				_trackingPoint = value;
				UpdateSortKey();
			}
		}

		/// <summary>
		/// Recreates the SortKey from changes made to keyfields. <see cref="SortKey" />
		/// </summary>
		public void UpdateSortKey()
		{
			// By name, the key is "_" scope "_" kind "_" text. For example, scope "a", kind "0"
			// and text "Foo" give "_a_0_Foo", so items group by scope first, then kind, then text.
			// Otherwise the buffer offset is zero-padded to ten digits: offset 1234 gives
			// "_ZZ0000001234", so string order matches numeric order.
			if (OptionsManager.SortKind.ByName == _sortKind)
			{
				this.SortKey = string.Format("_{0}_{1}_{2}", _sortKeyField_Scope, _sortKeyField_Kind, _text);
			}
			else
			{
				// get the offset for this item in the current snapshot
				int iOffset = 0;
				try
				{
					// Without a tracking point or text view this throws, and the offset stays 0.
					iOffset = _trackingPoint.GetPoint(_textView.TextBuffer.CurrentSnapshot).Position;
				}
				catch
				{
					// swallow in case the item is not alive
				}
				// An offset of 0, real or from a failed lookup, yields the bare prefix "_ZZ". This
				// sorts before every padded key.
				if (0 != iOffset)
				{
					// Ten-decimal digits to the right of the prefix
					this.SortKey = string.Format("{0}{1:0000000000}", _sortKeyPrefix, iOffset);
				}
				else
				{
					this.SortKey = _sortKeyPrefix;
				}

			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool HasChildren
		{
			get { return _hasChildren; }
			set
			{
				_hasChildren = value;
				OnPropertyChanged("HasChildren");
			}
		}

		/// <summary>
		/// Child items.
		/// </summary>
		public ObservableCollection<CodeMapItem> Items
		{
			get { return _items; }
			set
			{
				_items = value;
				OnPropertyChanged("Items");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public CodeMapItem ParentItem { get; set; }

		#region In-Code Documents Highlightling Properties
		/// <summary>
		/// Highlight color of the item in the code editor.
		/// </summary>
		public HighlightColor InCodeHighlightColor
		{
			get { return _inCodeHighlightColor; }
			set
			{
				_inCodeHighlightColor = value;
				OnPropertyChanged("InCodeHighlightColor");
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsRootElement
		{
			get { return _isRootElement; }
			set
			{
				_isRootElement = value;
				OnPropertyChanged("IsRootElement");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsClassType
		{
			get { return _isClassType; }
			set
			{
				_isClassType = value;
				OnPropertyChanged("IsClassType");
				// The scope field is written by IsClassType, IsRegion and IsPublic, and the last
				// write wins. For a class grouped by scope, setting IsPublic to true afterwards
				// replaces "a" or "z" with "b".
				if (value)
				{
					// class goes "to top" via sort key
					SortKeyField_Scope = _placeClassesAtTop ? "a" : "z";
				}
			}
		}

		/// <summary>
		/// Gives the tree view tooltip handler the ability to test items without mouseEnter (OriginalSource). Only one item in the tree will have this trait.
		/// </summary>
		public bool IsLastHoveredClassItem
		{
			get { return _isLastHoveredClassItem; }
			set
			{
				_isLastHoveredClassItem = value;
				OnPropertyChanged("IsLastHoveredClassItem");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				_isExpanded = value;
				OnPropertyChanged("IsExpanded");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsFromMetadata
		{
			get { return _isFromMetadata; }
			set
			{
				_isFromMetadata = value;
				OnPropertyChanged("IsFromMetadata");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsPublic
		{
			get { return _isPublic; }
			set
			{
				_isPublic = value;
				OnPropertyChanged("IsPublic");
				// Only a true value writes "b". Setting false leaves the earlier scope letter in
				// place rather than restoring "y".
				if (_groupByItemScope)
				{
					// public items are grouped via sort key
					if (value)
					{
						SortKeyField_Scope = "b";
					}
				}
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// Gets or sets whether the associated item is in the scope of the caret in the code editor.
		/// </summary>
		public bool IsWithCursor
		{
			get { return _isWithCursor; }
			set
			{
				_isWithCursor = value;
				OnPropertyChanged("IsWithCursor");
			}
		}

		/// <summary>
		/// Returns the item path: parent path, region, interface and item text joined by '#'.
		/// </summary>
		public string Path
		{
			get
			{
				// Parts are joined innermost first: interface, then region, then the parent's own
				// Path. For example, parent path "C", region "R" and text "M" give "C#R#M". This
				// recurses through ParentItem, so the cost grows with depth.
				string s = this.Text;
				try
				{
					// appends interface to create full interface path
					if (null != this.InterfaceItem)
					{
						s = this.InterfaceItem.Text + "#" + s;
					}
					// appends region to create full region path
					if (null != this.RegionItem)
					{
						s = this.RegionItem.Text + "#" + s;
					}
					// add ancestry
					if (null != this.ParentItem)
					{
						s = this.ParentItem.Path + "#" + s;
					}
				}
				catch (Exception ex)
				{
					Xout.LogExc(ex);
				}
				return s;
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public ProjectItem ProjectItem { get; set; }

		/// <summary>
		/// OK.
		/// </summary>
		public double Scale
		{
			get { return _scale; }
			set
			{
				_scale = value;
				OnPropertyChanged("Scale");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string Visibility
		{
			get { return _visibility; }
			set
			{
				_visibility = value;
				OnPropertyChanged("Visibility");
			}
		}

		/// <summary>
		/// The code model element this item represents.
		/// </summary>
		public CodeElement CodeElement { get; set; }

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsDragIndicatorUp
		{
			get { return _isDragIndicatorUp; }
			set
			{
				_isDragIndicatorUp = value;
				OnPropertyChanged("IsDragIndicatorUp");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsDragIndicatorDn
		{
			get { return _isDragIndicatorDn; }
			set
			{
				_isDragIndicatorDn = value;
				OnPropertyChanged("IsDragIndicatorDn");
			}
		}

		/// <summary>
		/// Passes Favorite state to parent items, and clears it level by level when no sibling is a favorite.
		/// </summary>
		public bool HasChildFavorite
		{
			get { return _hasChildFavorite; }
			set
			{
				// True propagates to the region if there is one, else to the parent. Each of those
				// repeats the step, so the flag climbs until an item with no ParentItem. False
				// clears the container only when none of its items is still a favorite, or a class
				// or region with favorite children; the check then repeats one level up. Nothing
				// propagates when ParentItem is null, even if RegionItem is set.
				_hasChildFavorite = value;
				if (null != this.ParentItem)
				{
					if (value)
					{
						// do not climb above region
						if (this.RegionItem != null)
							this.RegionItem.HasChildFavorite = true;
						else if (this.ParentItem != null)
							this.ParentItem.HasChildFavorite = true;
					}
					else
					{
						// retrieve either the region parent, or the class parent, or an ancestor parent
						CodeMapItem cmi = (this.RegionItem != null) ? this.RegionItem : this.ParentItem;

						if (cmi != null)
						{
							// collapses hasChild to false if no siblings in this region / parent is still favorite
							bool bDone = true;
							foreach (CodeMapItem sibling in cmi.Items)
							{
								if (((sibling.IsClassType || sibling.IsRegion) && sibling.HasChildFavorite) || sibling.IsFavorite)
								{
									bDone = false;
									break;
								}
							}
							if (bDone)
							{
								if (this.RegionItem != null)
									this.RegionItem.HasChildFavorite = false;
								else if (this.ParentItem != null)
									this.ParentItem.HasChildFavorite = false;
							}
						}
					}
				}
				OnPropertyChanged("HasChildFavorite");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsFavorite
		{
			get { return _isFavorite; }
			set
			{
				// Propagates like HasChildFavorite, but without the ParentItem check, so an item
				// with only a RegionItem still marks it. The field is assigned before the sibling
				// scan, so this item already counts as not a favorite when it is cleared.
				_isFavorite = value;
				if (_isFavorite)
				{
					// parent
					if (this.RegionItem != null)
						this.RegionItem.HasChildFavorite = true;
					else if (this.ParentItem != null)
						this.ParentItem.HasChildFavorite = true;
				}
				else
				{
					// retrieve either the region parent, or the class parent, or an ancestor parent
					CodeMapItem cmi = (this.RegionItem != null) ? this.RegionItem : this.ParentItem;

					if (cmi != null)
					{
						// collapses hasChildFavorite to false if no siblings in this region / parent is still favorite
						bool bDone = true;
						foreach (CodeMapItem sibling in cmi.Items)
						{
							if (((sibling.IsClassType || sibling.IsRegion) && sibling.HasChildFavorite) || sibling.IsFavorite)
							{
								bDone = false;
								break;
							}
						}
						if (bDone)
						{
							if (this.RegionItem != null)
								this.RegionItem.HasChildFavorite = false;
							else if (this.ParentItem != null)
								this.ParentItem.HasChildFavorite = false;
						}
					}
				}
				OnPropertyChanged("IsFavorite");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool ImageFavoriteVisible
		{
			get { return _imageFavoriteVisible; }
			set
			{
				_imageFavoriteVisible = value;
				OnPropertyChanged("ImageFavoriteVisible");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsInHistory
		{
			get { return _isInHistory; }
			set
			{
				_isInHistory = value;
				OnPropertyChanged("IsInHistory");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public int HistoryLevel
		{
			get { return _historyLevel; }
			set
			{
				// A level of 5 or less counts as in history. The container's
				// ChildInHistoryTopLevel becomes the smallest level among its direct items. It
				// uses ChildInHistoryTopLevel for classes and regions and HistoryLevel for the
				// rest. For example, siblings at 3 and 7 plus a region whose top is 2 give 2. The
				// field is written before the scan, so this item's new level is included.
				_historyLevel = value;

				this.IsInHistory = value <= 5;

				// color the parent/region 
				CodeMapItem cmiParent = (null == this.RegionItem) ? this.ParentItem : this.RegionItem;

				if (cmiParent != null)
				{
					// get the top history level among the children
					int iChildHlPoint = HistoryManager.HistoryLevelNotInHistory;
					foreach (CodeMapItem cmi in cmiParent.Items)
					{
						if (cmi.IsClassType || cmi.IsRegion)
						{
							if (cmi.ChildInHistoryTopLevel < iChildHlPoint)
								iChildHlPoint = cmi.ChildInHistoryTopLevel;
						}
						else
						{
							if (cmi.HistoryLevel < iChildHlPoint)
								iChildHlPoint = cmi.HistoryLevel;
						}
					}
					cmiParent.ChildInHistoryTopLevel = iChildHlPoint;
					cmiParent.HasChildInHistory = true;
				}

				OnPropertyChanged("HistoryLevel");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool HasChildInHistory
		{
			get { return _hasChildInHistory; }
			set
			{
				_hasChildInHistory = value;
				if (this.ParentItem != null)
				{
					if (_hasChildInHistory)
					{
						// do not climb above region
						if (this.RegionItem != null)
							this.RegionItem.HasChildInHistory = true;
						else if (this.ParentItem != null)
							this.ParentItem.HasChildInHistory = true;
					}
					else
					{
						// sibling check first
						bool bDone = true;
						// As with favorites, false clears the container only when no direct item
						// is still in history, or is a class or region with children in history.
						foreach (CodeMapItem sibling in (this.RegionItem != null ? this.RegionItem.Items : this.ParentItem.Items))
						{
							if (((sibling.IsClassType || sibling.IsRegion) && sibling.HasChildInHistory) || sibling.HistoryLevel != HistoryManager.HistoryLevelNotInHistory)
							{
								bDone = false;
								break;
							}
						}
						if (bDone)
						{
							if (this.RegionItem != null)
								this.RegionItem.HasChildInHistory = false;
							else if (this.ParentItem != null)
								this.ParentItem.HasChildInHistory = false;
						}
					}
				}
				OnPropertyChanged("HasChildInHistory");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public int LastVisitedLine { get; set; }

		/// <summary>
		/// OK.
		/// </summary>
		public int LastVisitedChar { get; set; }

		/// <summary>
		/// OK.
		/// </summary>
		public int ChildInHistoryTopLevel
		{
			get { return _childInHistoryTopLevel; }
			set
			{
				// Values above 5 are stored as HistoryLevelNotInHistory. Setting this recomputes
				// the same minimum one level up, and that setter repeats, so a change ripples up
				// to the top item.
				_childInHistoryTopLevel = (value <= 5) ? value : HistoryManager.HistoryLevelNotInHistory;

				// get the new top
				CodeMapItem cmiParent = (null == this.RegionItem) ? this.ParentItem : this.RegionItem;
				if (cmiParent != null)
				{
					// test the collection for changes
					int iChildHlPoint = HistoryManager.HistoryLevelNotInHistory;
					foreach (CodeMapItem cmi in cmiParent.Items)
					{
						if (cmi.IsClassType || cmi.IsRegion)
						{
							if (cmi.ChildInHistoryTopLevel < iChildHlPoint)
								iChildHlPoint = cmi.ChildInHistoryTopLevel;
						}
						else
						{
							if (cmi.HistoryLevel < iChildHlPoint)
								iChildHlPoint = cmi.HistoryLevel;
						}
					}

					// levels above 5 are reset to the initial level
					if (iChildHlPoint > 5)
						iChildHlPoint = HistoryManager.HistoryLevelNotInHistory;

					cmiParent.ChildInHistoryTopLevel = iChildHlPoint;
				}

				OnPropertyChanged("ChildInHistoryTopLevel");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string ImageSource
		{
			get { return _imageSource; }
			set
			{
				_imageSource = value;
				OnPropertyChanged("ImageSource");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string ImageVisibility
		{
			get { return _imageVisibility; }
			set
			{
				_imageVisibility = value;
				OnPropertyChanged("ImageVisibility");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public double ImgOpacity
		{
			get { return _imgOpacity; }
			set
			{
				_imgOpacity = value;
				OnPropertyChanged("ImgOpacity");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public CodeMapNamedBookmark NamedBookmark { get; set; }

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsNamedBookmark
		{
			get { return _isNamedBookmark; }
			set
			{
				_isNamedBookmark = value;
				OnPropertyChanged("IsNamedBookmark");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsNamedBookmarksContainer
		{
			get { return _isNamedBookmarksContainer; }
			set
			{
				_isNamedBookmarksContainer = value;
				OnPropertyChanged("IsNamedBookmarksContainer");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public CodeMapItem NamedBookmarksContainer
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsWorkbenchItem
		{
			get { return _isWorkbenchItem; }
			set
			{
				_isWorkbenchItem = value;
				OnPropertyChanged("IsWorkbenchItem");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsWorkbenchContainer
		{
			get { return _isWorkbenchContainer; }
			set
			{
				_isWorkbenchContainer = value;
				OnPropertyChanged("IsWorkbenchContainer");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsWorkbenchItemIndicator
		{
			get { return _isWorkbenchItemIndicator; }
			set
			{
				_isWorkbenchItemIndicator = value;
				OnPropertyChanged("IsWorkbenchItemIndicator");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string WorkbenchItemPath
		{
			get
			{
				// The path is FullName with the last name segment and its dot removed. For
				// example, Name "M" and FullName "NS.C.M" give "NS.C". An empty result, including
				// one from a failed lookup, is computed again on the next read. A directly set
				// non-empty value is kept.
				if (0 == _workbenchItemPath.Length)
				{
					if (this.CodeElement != null)
					{
						string s = string.Empty;
						try
						{
							string name = this.CodeElement.Name;
							// keep only the last part of the name
							int i = name.LastIndexOf('.');
							if (-1 != i)
							{
								name = this.CodeElement.Name.Substring(i + 1);
							}
							s = this.CodeElement.FullName.Substring(0, this.CodeElement.FullName.Length - name.Length - 1);
						}
						catch
						{
						}
						_workbenchItemPath = s;
					}
				}
				return _workbenchItemPath;
			}
			set
			{
				_workbenchItemPath = value;
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string WorkbenchProjectFullName
		{
			get
			{
				// Cached once non-empty; an empty result, for example from a missing CodeElement,
				// is retried on the next read.
				if (0 == _workbenchProjectFullName.Length)
				{
					string s = string.Empty;
					try
					{
						s = this.CodeElement.ProjectItem.ContainingProject.FullName;
					}
					catch
					{
					}
					_workbenchProjectFullName = s;
				}
				return _workbenchProjectFullName;
			}
			set
			{
				_workbenchProjectFullName = value;
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public string WorkbenchProjectItemFileName
		{
			get
			{
				if (0 == _workbenchProjectItemFileName.Length)
				{
					string s = string.Empty;
					try
					{
						s = this.CodeElement.ProjectItem.get_FileNames(0);
					}
					catch
					{
					}
					_workbenchProjectItemFileName = s;
				}
				return _workbenchProjectItemFileName;
			}
			set
			{
				_workbenchProjectItemFileName = value;
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public void InitFromCodeMapItem(CodeMapItem item)
		{
			// Copies the fields GetCodeElement needs to locate the element again. CodeElement and
			// Text are not copied.
			this.WorkbenchItemPath = item.WorkbenchItemPath;
			this.WorkbenchProjectFullName = item.WorkbenchProjectFullName;
			this.WorkbenchProjectItemFileName = item.WorkbenchProjectItemFileName;

			this.ImageSource = item.ImageSource;
			this.ImageVisibility = "Visible";
			this.AdditionalTitleInfo = item.AdditionalTitleInfo;
			this.IsPublic = item.IsPublic;

			this.IsWorkbenchItem = true;
		}

		/// <summary>
		/// OK.
		/// </summary>
		public void InitFromWorkbenchDataItem(WorkbenchDataItem item)
		{
			this.WorkbenchItemPath = item.ItemPath;
			this.WorkbenchProjectFullName = item.ProjectFullName;
			this.WorkbenchProjectItemFileName = item.ProjectItemFileName;

			this.ImageSource = item.ImageSource;
			this.ImageVisibility = "Visible";
			this.AdditionalTitleInfo = item.AdditionalTitleInfo;
			this.IsPublic = item.IsPublic;

			this.IsWorkbenchItem = true;
		}

		/// <summary>
		/// Searches the project and all its items until this Workbench item's project item is found; returns the code element if located.
		/// </summary>
		public CodeElement GetCodeElement(DTE2 dte2)
		{
			// The project containing this item
			Project project = null;

			// project's must not be "detached", i.e. they are loaded, and their projectitems can be walked successfully
			foreach (Project p in Support.GetLegalProjects(dte2))
			{
				// A project whose FullName throws is skipped rather than ending the search.
				try
				{
					if (p.FullName == this.WorkbenchProjectFullName)
					{
						project = p;
						break;
					}
				}
				catch
				{
				}
			}

			// Returns null, after logging, when no loaded project or no project item matches the
			// stored names.
			if (project == null)
			{
				Xout.LogInf("GetCodeElement, project is null, exiting");
				return null;
			}

			// We have a project; now find its projectItem and from it the CodeElement (walk its codeElements)
			ProjectItem projectItem = _FindProjectItem(project.ProjectItems);
			if (projectItem == null)
			{
				Xout.LogInf("GetCodeElement, projectItem is null, exiting");
				return null;
			}

			// open the source code document if it is not already
			if (!projectItem.get_IsOpen(EnvDTE.Constants.vsViewKindCode))
			{
				// The document is opened in code view before its FileCodeModel is walked.
				projectItem.Open(EnvDTE.Constants.vsViewKindCode);
			}
			return _FindCodeElement(projectItem);
		}

		// walks project directories for this item's project item; the file name is unique to the solution
		private ProjectItem _FindProjectItem(ProjectItems coll)
		{
			// Searches depth-first through nested project items, and the first item whose first
			// file name equals the stored one wins. An item whose file name cannot be read is
			// still searched for children.
			foreach (ProjectItem striker in coll)
			{
				string s = string.Empty;
				try
				{
					s = striker.get_FileNames(0);
				}
				catch
				{
				}
				if (s.Equals(this.WorkbenchProjectItemFileName))
					return striker;

				// look in children
				ProjectItems children = striker.ProjectItems;
				if (null != children && 0 < children.Count)
				{
					ProjectItem pi = _FindProjectItem(children);
					if (null != pi)
						return pi;
				}
			}
			return null;
		}

		private CodeElement _FindCodeElement(ProjectItem projectItem)
		{
			// The search path is WorkbenchItemPath, then ".", then Text. For example, "NS.C" and
			// "M" give "NS.C.M".
			return _FindCodeElement_Walker(string.Format("{0}.{1}", this.WorkbenchItemPath, this.Text), projectItem.FileCodeModel.CodeElements);
		}

		private CodeElement _FindCodeElement_Walker(string path, CodeElements coll)
		{
			foreach (CodeElement striker in coll)
			{
				string s = string.Empty;
				try
				{
					s = striker.FullName;
				}
				catch
				{
				}
				// Elements whose FullName cannot be read are skipped together with their children.
				if (!s.Equals(string.Empty))
				{
					if (path.Equals(s))
					{
						return striker;
					}
					// Appending "." keeps "NS.C" from matching "NS.Cx.M". The walk descends only
					// into elements that lie on the way to the path.
					if (path.StartsWith(s + ".") && 0 < striker.Children.Count)
					{
						// descend into the element that prefixes the path
						CodeElement found = _FindCodeElement_Walker(path, striker.Children);
						if (found != null)
							return found;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsImplementedInterface
		{
			get { return _isImplementedInterface; }
			set
			{
				_isImplementedInterface = value;
				OnPropertyChanged("IsImplementedInterface");
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public CodeMapItem InterfaceItem { get; set; }

		/// <summary>
		/// Region is a child of a Class, otherwise RegionItem is null.
		/// </summary>
		public bool IsRegion
		{
			get { return _isRegion; }
			set
			{
				_isRegion = value;
				OnPropertyChanged("IsRegion");
				// Kind "5" sorts regions after kind "0" items with the same scope letter. For
				// example, a region "R" with regions at top gets the key "_b_5_R" in by-name mode.
				if (value)
				{
					// sortKeyField pushes to end/bottom of tree node structure
					this.SortKeyField_Kind = "5";
					// region goes top via sort key
					this.SortKeyField_Scope = _placeRegionsAtTop ? "b" : "z";
				}
			}
		}

		/// <summary>
		/// OK.
		/// </summary>
		public CodeMapItem RegionItem { get; set; }

		/// <summary>
		/// The span of the region in the text buffer.
		/// </summary>
		public ITrackingSpan RegionExtent { get; set; }

		/// <summary>
		/// OK.
		/// </summary>
		public bool IsContextMenuVisible
		{
			get { return _isContextMenuVisible; }
			set
			{
				_isContextMenuVisible = value;
				OnPropertyChanged("IsContextMenuVisible");
			}
		}

		private void _treeViewContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			this.IsContextMenuVisible = true;
		}

		private void _treeViewContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			this.IsContextMenuVisible = false;
		}
		#endregion

		#region private fields

		// default scope field of the sort key
		private const string _sortKeyField_Scope_Default = "y";
		// prefix of offset-based sort keys
		private const string _sortKeyPrefix = "_ZZ";

		// Options data
		private bool _groupByItemScope;
		private bool _groupByItemKind;
		private bool _placeRegionsAtTop;
		private bool _placeClassesAtTop;
		private bool _showDocComments;
		private OptionsManager.SortKind _sortKind;

		private ITextView _textView;
		private string _id = string.Empty;
		private string _toolTipComplete = string.Empty;
		private string _text;
		private string _displayText;
		private string _additionalTitleInfo;
		private double _titleScaleX = 1.0;
		private double _titleScaleY = 1.0;
		private string _sortKey;
		private string _sortKeyField_Scope = _sortKeyField_Scope_Default;
		private string _sortKeyField_Kind = "0";
		private ITrackingPoint _trackingPoint;
		private Colors _classTypeItemColor = Colors.Blue;
		private bool _hasChildren;
		private double _scale = 1.0;
		private string _visibility = System.Windows.Visibility.Visible.ToString();
		private ObservableCollection<CodeMapItem> _items;
		private bool _isSelected;
		private bool _isWithCursor;
		private bool _isRootElement;
		private bool _isClassType;
		private bool _isLastHoveredClassItem;
		private bool _isExpanded;
		private bool _isFromMetadata;
		private bool _isPublic;
		private bool _isDragIndicatorUp;
		private bool _isDragIndicatorDn;
		private bool _hasChildFavorite;
		private bool _isFavorite;
		private bool _imageFavoriteVisible;
		private int _historyLevel = HistoryManager.HistoryLevelNotInHistory;
		private bool _isInHistory;
		private bool _hasChildInHistory;
		private int _childInHistoryTopLevel = HistoryManager.HistoryLevelNotInHistory;
		private HighlightColor _inCodeHighlightColor;

		private string _imageSource = @"img\method.ico";
		private string _imageVisibility = System.Windows.Visibility.Collapsed.ToString();
		private double _imgOpacity = 0.5;
		private bool _isNamedBookmark;
		private bool _isNamedBookmarksContainer;
		private bool _isWorkbenchItem;
		private bool _isWorkbenchContainer;
		private bool _isWorkbenchItemIndicator;
		private string _workbenchItemPath = string.Empty;
		private string _workbenchProjectFullName = string.Empty;
		private string _workbenchProjectItemFileName = string.Empty;

		private bool _isImplementedInterface;
		private bool _isRegion;
		private bool _isContextMenuVisible;
		#endregion

		#region Constructors
		private CodeMapItem()
		{
		}

		/// <summary>
		/// Constructs a CodeMapItem with the given text, taking sort and display settings from the options data.
		/// </summary>
		public CodeMapItem(string text, TreeView tvw, LoadedOptions optionsData, ITextView textView)
		{
			// Without options data, every option keeps its default value.
			if (null != optionsData)
			{
				_groupByItemScope = optionsData.GroupByItemScope;
				_groupByItemKind = optionsData.GroupByItemKind;
				_placeRegionsAtTop = optionsData.PlaceRegionsAtTop;
				_placeClassesAtTop = optionsData.PlaceClassesAtTop;
				_showDocComments = optionsData.ShowDocComments;

				_sortKind = optionsData.SortOrder;
			}

			// _textView and the options must be assigned before Text, because the Text setter
			// rebuilds the sort key from them. In offset mode no tracking point exists yet, so the
			// key starts as the bare prefix.
			_textView = textView;
			this.Text = text;

			ProjectItem = null;
			InterfaceItem = null;
			RegionItem = null;
			ParentItem = null;
			Items = new ObservableCollection<CodeMapItem>();
		}

		~CodeMapItem()
		{
		}
		#endregion
	}
	#endregion

	#region Roamer data classes
	/// <summary>
	/// OK.
	/// </summary>
	[DataContract()]
	public class HistoryDataItem
	{
		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public string CodeMapItemPath
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public int Line
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public int Char
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public int HistoryLevel
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		public HistoryDataItem(string codeMapItemPath, int historyLevel, int line, int ch)
		{
			this.CodeMapItemPath = codeMapItemPath;
			this.HistoryLevel = historyLevel;
			this.Line = line;
			this.Char = ch;
		}
	}

	/// <summary>
	/// OK.
	/// </summary>
	[DataContract()]
	public class ExpandedStateDataItem
	{
		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public string CodeMapItemPath
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public bool IsExpanded
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		public ExpandedStateDataItem(string codeMapItemPath, bool isExpanded)
		{
			this.CodeMapItemPath = codeMapItemPath;
			this.IsExpanded = isExpanded;
		}
	}

	/// <summary>
	/// OK.
	/// </summary>
	[DataContract()]
	public class FavoriteDataItem
	{
		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public string CodeMapItemPath
		{
			get;
			set;
		}

		/// <summary>
		/// No more info needed when a Favorite. OK.
		/// </summary>
		public FavoriteDataItem(string codeMapItemPath)
		{
			this.CodeMapItemPath = codeMapItemPath;
		}
	}

	/// <summary>
	/// OK.
	/// </summary>
	[DataContract()]
	public class InCodeHighlightDataItem
	{
		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public string CodeMapItemPath
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public HighlightColor Color
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		public InCodeHighlightDataItem(string codeMapItemPath, HighlightColor color)
		{
			this.CodeMapItemPath = codeMapItemPath;
			this.Color = color;
		}
	}
	#endregion

	#region General data classes
	/// <summary>
	/// Parameterized data holder for data items for roamer entries by project item.
	/// </summary>
	[DataContract()]
	public class ProjectItemData<T>
	{
		/// <summary>
		/// OK. Primary key for DataItems.
		/// </summary>
		[DataMember()]
		public string ProjectItemFileName
		{
			get;
			set;
		}

		/// <summary>
		/// OK.
		/// </summary>
		[DataMember()]
		public List<T> DataItems
		{
			get;
			set;
		}
		/// <summary>
		/// OK.
		/// </summary>
		public ProjectItemData(string projectItemFileName)
		{
			try
			{
				this.ProjectItemFileName = projectItemFileName;
				// DataContractSerializer skips constructors, so an instance restored by it has
				// DataItems only if the stored data contains them.
				this.DataItems = new List<T>();
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}
	}
	#endregion
}
