/*
 * Base for editor-defined fixed-duration assignments. The constructor adds name, reference type,
 * title, effect description, skill, duration, icon and a validity context as fixed children. It
 * then calls AddStoryletsAndContext so a subclass can add its target element and assign the start,
 * stop and complete storylets. The validity context gets PlayerHouse at index 0 before that call,
 * so a subclass target lands at index 1, and the OnRefsUpdated overrides re-read those slots after
 * a load. IsValidUnassignedBase binds the player house, tests the mandatory elements and resets
 * the context. AppendEffectDescriptionBase parses the effect text with the player and an optional
 * target.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
	using System;
	using System.Xml;
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Editor;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
	using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
	using Telmetra.StarDynasties.Engine.Creator.Story.Property;
	using Telmetra.StarDynasties.Engine.DomainComponentModel;
	using log4net;
	using Roles;
	using Text;

	internal abstract class LimitedFixedAssignmentBase : StoryletBase, ICreateableInternal
	{
		#region Private Fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(LimitedFixedAssignmentBase));

		/// <summary>
		/// Returned as this storylet's Context; the variables used for validity checks live in
		/// ValidityContextWrapper instead.
		/// </summary>
		private readonly EmptyContext _EmptyContext;

		private readonly StoryNameInput StoryNameInput;
		private readonly StoryStringNode ReferenceTypeNode;
		private readonly StoryStringNode Title;
		private readonly StoryStringNode EffectDescription;
		private readonly StoryEnumSelectionNode<HouseRole> RelatedSkillSelector;
		private readonly StoryNumberNode DurationNode;
		private readonly StoryIconNode Icon;
		/// <summary>
		/// Wraps the validity context in a storylet so it can sit among the fixed children. Its
		/// child 0 is PlayerHouse and child 1 is the subclass's target.
		/// </summary>
		protected readonly ContextStoryWrapper ValidityContextWrapper;
		/// <summary>
		/// Assigned by AddStoryletsAndContext. IsUnique dereferences all three storylet fields, so
		/// every subclass must set each one.
		/// </summary>
		protected AssignmentStoryletBase OnStartStorylet;
		protected AssignmentStoryletBase OnStopStorylet;
		protected AssignmentStoryletBase OnCompleteStorylet;
		private RelatedHouse PlayerHouse;

		#endregion

		#region Main Methods

		/// <summary>
		/// Called once from the base constructor, after PlayerHouse joins the validity context and
		/// before SetRefs. Implementations append their target element and assign all three
		/// storylet fields.
		/// </summary>
		protected abstract void AddStoryletsAndContext();

		#endregion

		#region Overridden ICreateableInternal

		public override string StoryName => this.StoryNameInput.GetValue();

		public override IVariableContainer Context => this._EmptyContext;

		public string CreateableName => this.StoryName;

		#endregion

		/// <summary>
		/// Read-through accessors that return the editor nodes' current values each time they are
		/// read.
		/// </summary>
		public HouseRole RelatedSkill => this.RelatedSkillSelector.GetSelectedItem();

		public float Duration => this.DurationNode.GetValue();

		public string IconID => this.Icon.GetIconName();

		public string ReferenceType => this.ReferenceTypeNode.GetValue();

		#region Initialation

		public LimitedFixedAssignmentBase()
			: base()
		{
			this.Serialization.TextKeyName = "Assignment";
			this.HelpInfo = $"This will allow you to add a custom assignment to the game. Custom assignments{'\r'}{'\n'}can only be fixed-duration assignments, and are more limited than the in-built {'\r'}{'\n'}ones. They are also quite complex, so they are not recommended if you are still {'\r'}{'\n'}finding your feet with this editor.{'\r'}{'\n'}{'\r'}{'\n'}The context of a Limited Fixed Assignment works somewhat differently to a normal{'\r'}{'\n'}storylet. The Validity Context is used to check whether an assignment can be {'\r'}{'\n'}triggered in the current world state, before the player chooses an assignee for{'\r'}{'\n'}the task. However it is not available for any other use.{'\r'}{'\n'}{'\r'}{'\n'}There are three storylets that can optionally be triggered over the lifetime of {'\r'}{'\n'}a fixed duration assignment. The On Start storylet will trigger when the {'\r'}{'\n'}assignment is started. The On Complete storylet will trigger if the assignment {'\r'}{'\n'}is completed. The On Stop storylet will trigger when the assignment is stopped,{'\r'}{'\n'}whether that is because it is completed, or because the player stopped it, or{'\r'}{'\n'}because some condition arose that made the assignment incompleteable (it's{'\r'}{'\n'}purpose is primarily cleanup). {'\r'}{'\n'}{'\r'}{'\n'}The On Start storylet context is tested after the player chooses an assignee. {'\r'}{'\n'}If it can not be matched, the assignment cannot be started with that assignee.{'\r'}{'\n'}The On Stop and On Complete storylet context is also tested before they are{'\r'}{'\n'}carried out, however a non-matching context will not prevent the assignment{'\r'}{'\n'}from being completed or stopped, it will only prevent the storylet from {'\r'}{'\n'}happening. You should therefore construct a context that is unlikely to fail.";

			this._EmptyContext = new EmptyContext();

			this.AddFixedChild(this.StoryNameInput = new StoryNameInput());

			// Serialised as a plain attribute, while Title and Effect Description use
			// TextAttribute mode.
			this.AddFixedChild(this.ReferenceTypeNode = new StoryStringNode(
				size: StringPropertySize.Small,
				name: "Reference Type",
				helpInfo: $"A string to use subsequently if you want to be able to fetch this assignment{'\r'}{'\n'}using the 'Is Reference Type' filter")
			{
				Serialization = { Mode = SerializationMode.Attribute }
			});

			// Doubled braces in the interpolated help text print literal placeholders such as
			// {PlayerCharacter}.
			this.AddFixedChild(this.Title = new StoryStringNode(
				size: StringPropertySize.Medium,
				name: "Title",
				helpInfo: $"The name of the assignment, as it is shown in the action list, or on the members{'\r'}{'\n'}panel. You only have access to {{PlayerCharacter}} and {{PlayerHouse}} as context. If{'\r'}{'\n'}this assignment has a target, it is also available as {{Target}}.")
			{
				Serialization = { Mode = SerializationMode.TextAttribute }
			});

			this.AddFixedChild(this.EffectDescription = new StoryStringNode(
				size: StringPropertySize.Large,
				name: "Effect Description",
				helpInfo: $"This is what the player is told will be the outcome of completing the {'\r'}{'\n'}assignment, in various tooltips. You only have access to {{PlayerCharacter}} and {'\r'}{'\n'}{{PlayerHouse}} as context. If this assignment has a target, it is also available{'\r'}{'\n'}as {{Target}}.")
			{
				Serialization = { Mode = SerializationMode.TextAttribute }
			});

			this.AddFixedChild(this.RelatedSkillSelector = new StoryEnumSelectionNode<HouseRole>());
			this.AddFixedChild(this.DurationNode = new StoryNumberNode("Duration", 100, 0, 1000));
			this.AddFixedChild(this.Icon = new StoryIconNode("Icon", null, "icon_terrain_shipyard"));

			// The second argument names the inner context node, replacing the wrapper's default
			// name "Context".
			this.AddFixedChild(this.ValidityContextWrapper = new ContextStoryWrapper(
				"Validity Context",
				"Show Assignment On Match"));

			this.PlayerHouse = new RelatedHouse(variableName: "PlayerHouse");
			// Added first, so PlayerHouse is child 0; both this class's OnRefsUpdated and the
			// subclasses rely on that order.
			this.ValidityContextWrapper._Context.AddNonRemovableChild(this.PlayerHouse);

			// Must follow the PlayerHouse insertion so the subclass's target element takes index
			// 1.
			this.AddStoryletsAndContext();

			// Runs the base reference setup after all children, including the subclass storylets,
			// exist; Load repeats it.
			this.SetRefs(this, null);
		}

		protected override void OnRefsUpdated()
		{
			// A load can replace the context's children, so the field is re-pointed at child 0. A
			// different element type there leaves it null through the as-cast.
			if (this.ValidityContextWrapper._Context.NumChildren > 0)
			{
				this.PlayerHouse = this.ValidityContextWrapper._Context.GetChild(0) as RelatedHouse;
			}
		}

		/// <summary>
		/// Rejects a name already used by one of the three storylets unless the asker is that same
		/// storylet. For example, OnStopStorylet checking its own name passes the second test but
		/// fails the first if OnStartStorylet has the same name. No other names are consulted.
		/// </summary>
		public override bool IsUnique(string name, object nameOwner)
		{
			if ((nameOwner != this.OnStartStorylet) 
				&& (name == this.OnStartStorylet.StoryName))
			{
				return false;
			}

			if ((nameOwner != this.OnStopStorylet)
				&& (name == this.OnStopStorylet.StoryName))
			{
				return false;
			}

			if ((nameOwner != this.OnCompleteStorylet)
				&& (name == this.OnCompleteStorylet.StoryName))
			{
				return false;
			}

			return true;
		}

		#endregion

		#region ICreateableInternal

		/// <summary>
		/// Sets the naming scope of StoryNameInput within the given pack, passing "NewAssignment".
		/// </summary>
		public void SetRefs(CreatorPack creatorPack)
		{
			this.StoryNameInput.SetNamingScope(creatorPack, this, "NewAssignment");
		}

		public void Save(XmlElement createableElement, CreatorPack creatorPack)
		{
			this.Save(null, createableElement, creatorPack);
		}

		public void Load(XmlElement createableElement, CreatorPack creatorPack)
		{
			// Reference setup is repeated after reading XML, as in the constructor.
			this.Load(null, createableElement, creatorPack);
			this.SetRefs(this, null);
		}

		#endregion

		/// <summary>
		/// Parses the text stored under TextKey + ".EffectDescription" with PlayerCharacter and
		/// PlayerHouse bound. Target is added only when one is given, so {Target} is bound only for
		/// targeted calls.
		/// </summary>
		protected void AppendEffectDescriptionBase(LazyText text, Entity target)
		{
			if (target == null)
			{
				this.Game.ParsingManager.AppendParsedTextByKey(
					this.TextKey + ".EffectDescription",
					"PlayerCharacter", this.Game.PlayerCharacter,
					"PlayerHouse", this.Game.PlayerHouse,
					text);
			}
			else
			{
				this.Game.ParsingManager.AppendParsedTextByKey(
					this.TextKey + ".EffectDescription",
					"PlayerCharacter", this.Game.PlayerCharacter,
					"PlayerHouse", this.Game.PlayerHouse,
					"Target", target,
					text);
			}
		}

		/// <summary>
		/// Subclasses bind their target element before calling this. It binds the player house,
		/// tests the mandatory elements and resets the context before returning the saved result,
		/// so no bound entities carry over to the next check.
		/// </summary>
		protected bool IsValidUnassignedBase()
		{
			this.PlayerHouse.Entity = this.Game.PlayerHouse;
			bool passed = this.ValidityContextWrapper._Context.HasMandatory(false);
			this.ValidityContextWrapper._Context.Reset();

			return passed;
		}

		#region ContextStoryWrapper

		/// <summary>
		/// Storylet with a null StoryName whose only fixed child is a StoryNodeContext. That
		/// context is exposed both as Context and as the public _Context field, so the outer
		/// assignment can add elements to it.
		/// </summary>
		public class ContextStoryWrapper : StoryletBase
		{
			#region StoryletBase

			public override string StoryName => null;

			public override IVariableContainer Context => this._Context;

			#endregion

			public readonly StoryNodeContext _Context;

			public ContextStoryWrapper(string wrapperName, string contextName = "Context")
				: base(wrapperName)
			{
				this.AddFixedChild(this._Context = new StoryNodeContext(contextName));
			}
		}
		#endregion
	}
}
