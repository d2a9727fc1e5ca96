/*
 * Holds how one story node maps to XML: the mode, its element or attribute names, the text-key
 * name and how dynamic children are named and created. Every name set through a property or alias
 * is filtered into a usable XML name, and the blueprint name is stripped of markup characters.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
	internal class StoryNodeSerializationSettings
	{
		public SerializationMode Mode;
		public string TextKeyName;
		
		public string FixedChildBlueprintName;
		public IStoryChildNodeFactory DynamicChildFactory;

		/// <summary>
		/// Slot 0 is the primary identifier. Later entries are aliases that Load also accepts,
		/// exposed read-only through AttributeIdentifierNameList.
		/// </summary>
		private List<string> _IdentifierNameList = new List<string>();
		public IList<string> AttributeIdentifierNameList { get; private set; }
		
		private string _DynamicChildName;
		private string _BlueprintName;

		/// <summary>
		/// Characters are stripped from these names rather than escaped. The class lists let
		/// letters, digits, underscores and periods through; hyphens are stripped as well.
		/// </summary>
		private static Regex ElementFilterBadCharacters = new Regex(@"[^a-zA-Z0-9_\.]", RegexOptions.Compiled);
		private static Regex TextFilterBadCharacters = new Regex(@"[<>&]", RegexOptions.Compiled);
		/// <summary>
		/// This strips leading characters until the name begins with a letter or an
		/// underscore.
		/// </summary>
		private static Regex ElementFilterBadStart = new Regex(@"^[^a-zA-Z_]*", RegexOptions.Compiled);
		

		
		public string IdentifierName
		{
			get { return _IdentifierNameList[0]; }
			set { _IdentifierNameList[0] = GetAsValidElementName(value); }
		}
		
		public string DynamicChildName
		{
			get
			{
				return _DynamicChildName;
			}
			set
			{
				_DynamicChildName = GetAsValidElementName(value);
			}
		}
		
		public string BlueprintName
		{
			get
			{
				return _BlueprintName;
			}
			set
			{
				_BlueprintName = GetAsValidAttributeText(value);
			}
		}
		


		//
		// Constructors
		//

		public StoryNodeSerializationSettings()
		{
			// The null placeholder makes slot 0 exist before IdentifierName or InferName fills it.
			_IdentifierNameList.Add(null);
			AttributeIdentifierNameList = _IdentifierNameList.AsReadOnly();
		}

		
		
		
		//
		// Member Data Modification
		//

		public void InferName(Type type)
		{
			_IdentifierNameList[0] = CreatorHelper.GetReadableName(type);
			_IdentifierNameList[0] = GetAsValidElementName(_IdentifierNameList[0]);
		}
		
		/// <summary>
		/// addExact skips filtering, so an alias can match names written before filtering.
		/// Duplicate aliases are ignored.
		/// </summary>
		public void AddAttributeIdentifierNameAlias(string identifierName, bool addExact = false)
		{
			if (string.IsNullOrEmpty(identifierName))
			{
				throw new ArgumentNullException("identifierName");
			}
			
			if (!addExact)
				identifierName = GetAsValidElementName(identifierName);
			
			if (!_IdentifierNameList.Contains(identifierName))
			{
				_IdentifierNameList.Add(identifierName);
			}
		}



		//
		// Utility
		//
		
		private string GetAsValidElementName(string name)
		{
			// For example, "2nd-Item" loses the hyphen to give "2ndItem", then its leading digit
			// to give "ndItem". "XMLData" loses its "xml" prefix to give "Data".
			name = ElementFilterBadCharacters.Replace(name, "");
			name = ElementFilterBadStart.Replace(name, "");
			while (name.StartsWith("xml", StringComparison.OrdinalIgnoreCase))
			{
				name = name.Substring(3);
			}
			
			// "Type" is refused because it is the attribute name written on dynamic child
			// elements, where an attribute-mode child would collide with it.
			if (name == "Type")
			{
				name = null;
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException();
			}

			return name;
		}
		
		private string GetAsValidAttributeText(string text)
		{
			// Removes the characters <, > and &.
			return TextFilterBadCharacters.Replace(text, "");
		}
	}
}
