/*
 * Builds the tree of editable story nodes and moves it to and from XML. Each node holds fixed
 * children, which subclasses add when they are built, and dynamic children, which are added at run
 * time and which Load recreates through the serialization settings' factory. Save and Load choose
 * a path from Serialization.Mode. Attribute nodes read or write one attribute on the element they
 * are handed, TextAttribute nodes go through the creator pack's text library under their parent's
 * TextKey, and any other mode recurses into the children. SetRefs pushes the owning story and game
 * down the whole tree. Refs must be set before a text-library save, because the text key is built
 * from the story's prefix.
 */
using System;
using System.Xml;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
	internal class StoryNode : IEditorNode, IEditorHasHelpInfo, IStoryNode
	{
		
		//
		// Member data
		//
		
		public string Name { get; protected set; }
		public string HelpInfo { get; protected set; }
		
		public StoryNodeSerializationSettings Serialization { get; private set; }
		public StoryNode Parent { get; private set; }
		public string TextKey { get; private set; }
		
		protected StoryletBase Story { get; private set; }
		protected Game Game { get; private set; }
		
		/// <summary>
		/// Fixed children always come before dynamic ones in the combined child index that GetChild
		/// and NumChildren expose.
		/// </summary>
		private System.Collections.Generic.List<StoryNode> FixedChildList = new System.Collections.Generic.List<StoryNode>();
		private System.Collections.Generic.List<StoryNode> DynamicChildList = new System.Collections.Generic.List<StoryNode>();
		
		
		//
		// Member data access
		//
		
		public virtual bool IsValid { get { return true; } }
		
		public int NumChildren { get { return this.FixedChildList.Count + DynamicChildList.Count; } }
		public int NumFixedChildren { get { return this.FixedChildList.Count; } }
		public int NumDynamicChildren { get { return this.DynamicChildList.Count; } }

		
		
		//
		// Constructors
		//

		public StoryNode(string name = null, string helpInfo = null)
		{
			this.Name = name;
			this.HelpInfo = helpInfo;
			
			//Serialization
			this.Serialization = new StoryNodeSerializationSettings();
			// With no name, the display name and identifier both come from the type. A given name
			// becomes the identifier through the element-name filter, which throws if nothing
			// usable is left.
			if (this.Name == null)
			{
				this.Name = CreatorHelper.GetReadableName(GetType());
				
				//Alias
				this.Serialization.InferName(GetType());
			}
			else
			{
				this.Serialization.IdentifierName = this.Name;
			}
			// Written as the "Type" attribute of dynamic children and used to recreate the same
			// type on load and duplication.
			this.Serialization.BlueprintName = GetType().Name;
			// Default mode; leaf subclasses such as StoryNumberNode switch to Attribute.
			this.Serialization.Mode = SerializationMode.ChildElement;
		}

		
		
		
		//
		// Member data access
		//
		
		public IEditorNode GetChild(int index)
		{
			// Maps the combined index onto the two lists. With 3 fixed children, index 4 is
			// dynamic child 1. Unlike GetDynamicChild, this does not check bounds, so a negative
			// or too-large index throws.
			if (index < this.FixedChildList.Count)
			{
				return this.FixedChildList[index];
			}
			else
			{
				return this.DynamicChildList[index - this.FixedChildList.Count];
			}
		}
		
		/// <summary>
		/// Children get their refs before OnRefsUpdated runs, so the callback sees a fully wired
		/// subtree.
		/// </summary>
		public virtual void SetRefs(StoryletBase story, Game game)
		{
			this.Story = story;
			this.Game = game;
			
			for (int i = 0; i < FixedChildList.Count; i++)
			{
				FixedChildList[i].SetRefs(this.Story, this.Game);
			}

			for (int i = 0; i < DynamicChildList.Count; i++)
			{
				DynamicChildList[i].SetRefs(this.Story, this.Game);
			}
			
			OnRefsUpdated();
		}
		
		public void Save(StoryNode parentNode, XmlElement nodeElement, CreatorPack creatorPack)
		{
			// For non-ChildElement nodes, the parent passes its own element, so the attribute
			// lands on the parent's element.
			if (Serialization.Mode == SerializationMode.Attribute)
			{
				XmlAttribute attribute = nodeElement.OwnerDocument.CreateAttribute(Serialization.IdentifierName);
				attribute.Value = GetValueAsText();
				nodeElement.Attributes.Append(attribute);
			}
			else if (Serialization.Mode == SerializationMode.TextAttribute)
			{
				if (parentNode == null)
				{
					throw new Exception("Cannot save to text library since node has no parent, for " + ToString() + " (" + GetType().FullName + ")");
				}
				// Makes sure the parent has a text key before the library key is built. For
				// example, parent key "A.B" and identifier "Text" give "A.B.Text".
				parentNode.VerifyTextKey(creatorPack);
				
				creatorPack.SetText(parentNode.TextKey + "." + Serialization.IdentifierName, GetValueAsText());
			}
			else
			{
				// ChildElement children get their own element named by their identifier. Other
				// modes write into this node's element.
				for (int i = 0; i < FixedChildList.Count; i++)
				{
					if (FixedChildList[i].Serialization.Mode == SerializationMode.ChildElement)
					{
						XmlElement element = nodeElement.OwnerDocument.CreateElement(FixedChildList[i].Serialization.IdentifierName);
						nodeElement.AppendChild(element);
						FixedChildList[i].Save(this, element, creatorPack);
					}
					else
					{
						FixedChildList[i].Save(this, nodeElement, creatorPack);
					}
				}

				// Both settings are required here so that Load can find and recreate these
				// children later.
				if (DynamicChildList.Count > 0 &&
					(String.IsNullOrEmpty(Serialization.DynamicChildName) || Serialization.DynamicChildFactory == null))
				{
					throw new Exception("Incorrect serialization settings for dynamic children of {" + ToString() + "}");
				}

				for (int i = 0; i < DynamicChildList.Count; i++)
				{
					XmlElement element = nodeElement.OwnerDocument.CreateElement(Serialization.DynamicChildName);
					nodeElement.AppendChild(element);
					
					// With a fixed blueprint, every dynamic child is the same type and no Type
					// attribute is needed. LastChild is the element appended just above.
					if (Serialization.FixedChildBlueprintName == null)
					{
						XmlAttribute typeAttribute = nodeElement.OwnerDocument.CreateAttribute("Type");
						typeAttribute.Value = DynamicChildList[i].Serialization.BlueprintName;
						nodeElement.LastChild.Attributes.Append(typeAttribute);
					}
					DynamicChildList[i].Save(this, element, creatorPack);
				}
				
				// Written after the children because a TextAttribute child calls VerifyTextKey on
				// this node during its own save, which may set or change TextKey.
				if (!String.IsNullOrEmpty(TextKey))
				{
					XmlAttribute textKeyAttribute = nodeElement.OwnerDocument.CreateAttribute("TextKey");
					textKeyAttribute.Value = TextKey;
					nodeElement.Attributes.Append(textKeyAttribute);
				}
			}
		}
		
		public void Load(StoryNode parentNode, XmlElement nodeElement, CreatorPack creatorPack)
		{
			if (Serialization.Mode == SerializationMode.Attribute)
			{
				XmlAttribute attribute = null;
				// Tries the primary identifier first, then any aliases in order; the first
				// attribute present wins.
				for (int i = 0; i < Serialization.AttributeIdentifierNameList.Count && attribute == null; i++)
				{
					attribute = nodeElement.Attributes[Serialization.AttributeIdentifierNameList[i]];
				}

				if (attribute == null)
				{
					// A missing attribute still calls SetValueFromText, with null, so the subclass
					// can fall back to its default.
					SetValueFromText(null);
				}
				else
				{
					SetValueFromText(attribute.Value);
				}
			}
			else if (Serialization.Mode == SerializationMode.TextAttribute)
			{
				if (parentNode == null)
				{
					throw new Exception("Cannot load from text library since node has no parent, for " + ToString() + " (" + GetType().FullName + ")");
				}
				SetValueFromText(creatorPack.GetText(parentNode.TextKey + "." + Serialization.IdentifierName));
			}
			else
			{
				// Read before the fixed children load, because TextAttribute children build their
				// library key from this TextKey.
				XmlAttribute textKeyAttribute = nodeElement.Attributes["TextKey"];
				if (textKeyAttribute != null)
				{
					TextKey = textKeyAttribute.Value;
				}
				
				for (int i = 0; i < FixedChildList.Count; i++)
				{
					if (FixedChildList[i].Serialization.Mode == SerializationMode.ChildElement)
					{
						// A missing child element leaves that child as it was constructed.
						XmlElement element = nodeElement[FixedChildList[i].Serialization.IdentifierName];
						if (element != null)
						{
							FixedChildList[i].Load(this, element, creatorPack);
						}
					}
					else
					{
						FixedChildList[i].Load(this, nodeElement, creatorPack);
					}
				}

				// Existing dynamic children are dropped without OnDynamicChildRemoved. The
				// reloaded ones get neither OnDynamicChildAdded nor SetRefs here, so callers set
				// refs afterwards.
				DynamicChildList.Clear();
				foreach (XmlNode node in nodeElement.ChildNodes)
				{
					if (node.NodeType == XmlNodeType.Element &&
						node.Name == Serialization.DynamicChildName)
					{
						StoryNode childNode = null;
						
						// Blueprint choice: the fixed blueprint name if set, otherwise the
						// element's Type attribute, otherwise null. If the factory cannot build
						// that blueprint, it falls back to its default instance.
						string blueprintName = Serialization.FixedChildBlueprintName;
						if (String.IsNullOrEmpty(blueprintName))
						{
							XmlAttribute typeAttribute = node.Attributes["Type"];
							if (typeAttribute != null)
							{
								blueprintName = typeAttribute.InnerText;
							}
						}
						childNode = Serialization.DynamicChildFactory.CreateInstanceFromBlueprintName(blueprintName);
						if (childNode == null)
						{
							childNode = Serialization.DynamicChildFactory.CreateDefaultInstance();
						}
						
						if (childNode == null)
						{
							throw new Exception("Cannot create dynamic child story node for {" + ToString() + "}");
						}
						
						DynamicChildList.Add(childNode);
						childNode.Parent = this;
						childNode.Load(this, node as XmlElement, creatorPack);
					}
				}
			}
			
			// Runs in every mode, and for container nodes only after the whole subtree has loaded.
			OnLoad(creatorPack);
		}
		
		/// <summary>
		/// Clones a dynamic child by saving it into a scratch XML document and loading that into a
		/// new instance. The copy is appended at the end of the list, and an index at or beyond the
		/// count does nothing.
		/// </summary>
		public void DuplicateDynamicChild(int index, CreatorPack creatorPack)
		{
			if (index < DynamicChildList.Count)
			{
				if (String.IsNullOrEmpty(Serialization.DynamicChildName) ||
					Serialization.DynamicChildFactory == null)
				{
					throw new Exception("Incorrect serialization settings for dynamic children of {" + ToString() + "}");
				}
				
				XmlDocument tempDocument = new XmlDocument();
				// The scratch parent gives the element an owner document for the nested Save calls
				// to create nodes in.
				XmlElement tempParent = tempDocument.CreateElement("Parent");
				tempDocument.AppendChild(tempParent);
				XmlElement tempElement = tempParent.OwnerDocument.CreateElement(Serialization.DynamicChildName);
				tempParent.AppendChild(tempElement);
				
				DynamicChildList[index].Save(this, tempElement, creatorPack);

				StoryNode childNode;
				string blueprintName = Serialization.FixedChildBlueprintName;
				if (String.IsNullOrEmpty(blueprintName))
				{
					// Reuses the source child's blueprint so the copy has the same type.
					blueprintName = DynamicChildList[index].Serialization.BlueprintName;
				}
				childNode = Serialization.DynamicChildFactory.CreateInstanceFromBlueprintName(blueprintName);
				if (childNode == null)
				{
					childNode = Serialization.DynamicChildFactory.CreateDefaultInstance();
				}

				if (childNode == null)
				{
					throw new Exception("Cannot create dynamic child story node for {" + ToString() + "}");
				}

				DynamicChildList.Add(childNode);
				childNode.Parent = this;
				childNode.Load(this, tempElement, creatorPack);
				
				// Load does not set refs, so the copy is wired to the story and game here. This
				// path does not call OnDynamicChildAdded.
				childNode.SetRefs(Story, Game);
				
				creatorPack.ClearCaches();
			}
		}
		
		
		
		//
		// Callbacks
		//
		
		protected virtual void OnRefsUpdated()
		{
		}
		
		protected virtual void OnLoad(CreatorPack creatorPack)
		{
		}

		/// <summary>
		/// The default of null means a plain node has no value of its own; leaf subclasses override
		/// this pair.
		/// </summary>
		protected virtual string GetValueAsText()
		{
			return null;
		}
		
		protected virtual void SetValueFromText(string value)
		{
		}
		
		protected virtual void OnDynamicChildAdded(StoryNode child)
		{
		}
		
		protected virtual void OnDynamicChildRemoved(StoryNode child)
		{
		}
		
		
		
		
		//
		// Utility
		//

		protected void AddFixedChild(StoryNode childNode)
		{
			if (childNode != null)
			{
				FixedChildList.Add(childNode);
				childNode.Parent = this;
				
				//Set child ref if child is being added after init ref call
				if (this.Story != null)
				{
					childNode.SetRefs(this.Story, this.Game);
				}
			}
		}

		protected void InsertFixedChild(int index, StoryNode childNode)
		{
			if (childNode != null)
			{
				FixedChildList.Insert(index, childNode);
				childNode.Parent = this;
				
				//Set child ref if child is being added after init ref call
				if (this.Story != null)
				{
					childNode.SetRefs(this.Story, this.Game);
				}
			}
		}

		protected void RemoveFixedChild(StoryNode childNode)
		{
			// The removed child keeps its Parent reference.
			FixedChildList.Remove(childNode);
		}
		
		protected void AddDynamicChild(StoryNode childNode)
		{
			if (childNode != null)
			{
				DynamicChildList.Add(childNode);
				childNode.Parent = this;
				// Unlike the fixed-child methods, refs are set here even when Story is still null.
				childNode.SetRefs(this.Story, this.Game);
				OnDynamicChildAdded(childNode);
			}
		}

		protected void InsertDynamicChild(int index, StoryNode childNode)
		{
			if (childNode != null)
			{
				DynamicChildList.Insert(index, childNode);
				childNode.Parent = this;
				childNode.SetRefs(this.Story, this.Game);
				OnDynamicChildAdded(childNode);
			}
		}

		protected StoryNode GetDynamicChild(int index)
		{
			if (index < 0 || index >= DynamicChildList.Count)
				return null;
			return DynamicChildList[index];
		}
		
		protected void RemoveDynamicChild(int dynamicChildIndex)
		{
			// An out-of-range index is ignored. The callback runs after the child has left the
			// list.
			if (dynamicChildIndex >= 0 && dynamicChildIndex < DynamicChildList.Count)
			{
				StoryNode childNode = DynamicChildList[dynamicChildIndex];
				DynamicChildList.RemoveAt(dynamicChildIndex);
				OnDynamicChildRemoved(childNode);
			}
		}

		protected void SortDynamicChildren(Comparison<StoryNode> comparison)
		{
			DynamicChildList.Sort(comparison);
		}

		
		
		
		//
		// Utility
		//

		private void VerifyTextKey(CreatorPack creatorPack)
		{
			if (String.IsNullOrEmpty(Serialization.TextKeyName))
			{
				throw new Exception("TextKeyName not defined for " + ToString() + " (" + GetType().FullName + ")");
			}
			// Needs Story to be set, since the key prefix comes from Story.GetTextKeysPrefix().
			// The current key and owner are passed to the pack, which returns the key to keep.
			TextKey = creatorPack.GetUniqueKey(Story.GetTextKeysPrefix() + "." + Serialization.TextKeyName, TextKey, this);
		}
	}
}
