/*
 * Models an emotional assessment as a tree in which each Feeling holds a signed intensity, a
 * description, the modifiers that shaped it and any child feelings. FromList builds a parent whose
 * intensity is the sum of its children's, and CompareTo orders feelings by absolute strength.
 * GetAppendedDescription and GetWorking render the modifiers as a short icon line plus a fuller
 * breakdown. The BucketFeelingByUpdate overloads group feelings under the root EventUpdate behind
 * them.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion
{
	public class Feeling : IComparable<Feeling>
	{
		/// <summary>
		/// After construction neither list is null, because the main constructor substitutes empty
		/// lists; lists passed in are stored as given and not copied, so later edits by a caller
		/// show up here.
		/// </summary>
		public readonly IList<IFeelingModifier> ModifierList;
		public readonly IList<Feeling> ChildFeelingList;

		public float Intensity
		{
			get;
			internal set;
		}

		public LazyText Description
		{
			get;
			private set;
		}

		internal Feeling(float intensity, LazyText description, List<IFeelingModifier> modifierImpactList, List<Feeling> childFeelingList)
		{
			Intensity = intensity;
			Description = description;
			ModifierList = modifierImpactList == null ? new List<IFeelingModifier>() : modifierImpactList;
			ChildFeelingList = childFeelingList == null ? new List<Feeling>() : childFeelingList;
		}

		/// <summary>
		/// Each ModifierImpact is wrapped in a FeelingModifierImpact, so every modifier built this
		/// way reports AddFractionOfBase.
		/// </summary>
		internal Feeling(float intensity, LazyText description, IEnumerable<ModifierImpact> modifierImpacts, List<Feeling> childFeelingList = null)
			: this(intensity, description, modifierImpacts.Select(m => new FeelingModifierImpact(m)).Cast<IFeelingModifier>().ToList(), childFeelingList)
		{
		}

		internal Feeling(float intensity, LazyText description, List<Feeling> childFeelingList)
			: this(intensity, description, (List<IFeelingModifier>)null, childFeelingList)
		{
		}

		internal Feeling(float intensity, LazyText description)
			: this(intensity, description, (List<IFeelingModifier>)null, null)
		{
		}

		internal Feeling(LazyText description)
			: this(0, description, (List<IFeelingModifier>)null, null)
		{
		}

		public override string ToString()
		{
			// A leading "+ " marks a feeling with children and a trailing " (...)" marks one with
			// modifiers; an intensity of 0.123 prints as 12.30.
			return (ChildFeelingList.Count > 0 ? "+ " : "") + (Intensity * 100).ToString("n2") + " " + Description?.ToString() + (ModifierList.Count > 0 ? " (...)" : "");
		}

		/// <summary>
		/// With exactly one feeling and collapsing on, that child itself is returned and
		/// description is discarded; otherwise a new parent sums the intensities, so 0.3 and -0.1
		/// give 0.2, and an empty list gives a childless feeling of 0.
		/// </summary>
		public static Feeling FromList(LazyText description, List<Feeling> feelingList, bool collapseOneChildConnections = true)
		{
			if (feelingList.Count == 1 & collapseOneChildConnections)
			{
				return feelingList[0];
			}
			else 
			{
				return new Feeling(feelingList.Sum(f => { return f.Intensity; }), description, feelingList);
			}
		}

		/// <summary>
		/// Only absolute intensity counts, so -0.8 ranks above 0.3, and 0.4 and -0.4 compare equal.
		/// </summary>
		public int CompareTo(Feeling other)
		{
			float magnitude = Math.Abs(Intensity);
			float otherMagnitude = Math.Abs(other.Intensity);
			if (magnitude > otherMagnitude)
			{
				return 1;
			}
			if (magnitude < otherMagnitude)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// With no modifiers Description is returned unchanged; otherwise a line starting with a
		/// newline lists only modifiers that have an image, each as amount plus icon, and pairs it
		/// with GetWorking's breakdown in a SimpleTextElement.
		/// </summary>
		public LazyText GetAppendedDescription()
		{
			if (ModifierList.Count == 0)
			{
				return Description;
			}

			var mods = LazyText.Get(Environment.NewLine);
			for (int i = 0; i < ModifierList.Count; i++)
			{
				if (ModifierList[i].Image != null)
				{
					mods.Append(" ");
					var mod = ModifierList[i];
					// A fraction of 0.25 shows as 25%; for zero or negative intensity the styling
					// flips, a positive amount going through AppendNegative and any other amount
					// through AppendPositive.
					bool usePercent = mod.Operation == FeelingModifierOperation.AddFractionOfBase;
					if (usePercent)
					{
						if (Intensity > 0)
							mods.AppendColorCodedSigned(mod.Amount * 100, 0, "%");
						else if (mod.Amount > 0)
							mods.AppendNegative("+", mod.Amount * 100, 0, "%");
						else
							mods.AppendPositive(mod.Amount * 100, 0, "%");
					}
					else if (mod.Operation == FeelingModifierOperation.Multiply)
					{
						if (Intensity > 0)
							mods.AppendColorCoded("x", mod.Amount, 0);
						else if (mod.Amount > 0)
							mods.AppendNegative("x", mod.Amount, 0);
						else
							mods.AppendPositive("x", mod.Amount, 0);
					}

					// Operations other than the two handled above contribute only the icon.
					mods.AppendIcon(ModifierList[i].Image.ID, ModifierList[i].Image.Color, 1.5f, -0.5f);
				}
			}

			return LazyText.Get(
				Description,
				" ",
				new SimpleTextElement(mods.ToString(), GetWorking()));
		}

		/// <summary>
		/// Lists every modifier, including those without an image, one per line with newlines only
		/// between entries: formatted amount, then Text, then the icon if there is one.
		/// </summary>
		LazyText GetWorking()
		{
			var text = LazyText.Get();
			for (int i = 0; i < ModifierList.Count; i++)
			{
				if (i > 0)
				{
					text.Append(Environment.NewLine);
				}
				var mod = ModifierList[i];

				bool usePercent = mod.Operation == FeelingModifierOperation.AddFractionOfBase;
				if (usePercent)
				{
					if (Intensity > 0)
						text.AppendColorCodedSigned(mod.Amount * 100, 0, "%");
					else if (mod.Amount > 0)
						text.AppendNegative("+", mod.Amount * 100, 0, "%");
					else
						text.AppendPositive(mod.Amount * 100, 0, "%");
				}
				else if (mod.Operation == FeelingModifierOperation.Multiply)
				{
					if (Intensity > 0)
						text.AppendColorCoded("x", mod.Amount, 0);
					else if (mod.Amount > 0)
						text.AppendNegative("x", mod.Amount, 0);
					else
						text.AppendPositive("x", mod.Amount, 0);
				}

				text.Append(" ", mod.Text);

				if (mod.Image != null)
				{
					text.Append(" ");
					text.AppendIcon(mod.Image.ID, mod.Image.Color, 1.5f, -0.5f);
				}
			}
			return text;
		}

		/// <summary>
		/// Feelings from an EventEmotion join the bucket keyed by their update's RootNode, and that
		/// bucket is created the first time its root is seen, so buckets keep first-appearance
		/// order; feelings from any other emotion go to nonUpdateBucket.
		/// </summary>
		internal void BucketFeelingByUpdate(InternalEmotion emotion, List<Utility.Tuple<EventUpdate, List<Feeling>>> updateBucketList, List<Feeling> nonUpdateBucket)
		{
			var eventEmotion = emotion as EventEmotion;
			if (eventEmotion != null)
			{
				var matchingEvent = updateBucketList.FirstOrDefault(e => { return e.Item1 == eventEmotion.Update.RootNode; });
				if (matchingEvent == null)
				{
					updateBucketList.Add(new Utility.Tuple<EventUpdate, List<Feeling>>(eventEmotion.Update.RootNode, new List<Feeling>() { this }));
				}
				else
				{
					matchingEvent.Item2.Add(this);
				}
			}
			else
			{
				nonUpdateBucket.Add(this);
			}
		}

		/// <summary>
		/// Groups the same way, keyed by the opinion's RelatedUpdate root; this overload has no
		/// fallback bucket.
		/// </summary>
		internal void BucketFeelingByUpdate(Opinion opinion, List<Utility.Tuple<EventUpdate, List<Feeling>>> updateBucketList)
		{
			var matchingEvent = updateBucketList.FirstOrDefault(e => e.Item1 == opinion.RelatedUpdate.RootNode);
			if (matchingEvent == null)
			{
				updateBucketList.Add(new Utility.Tuple<EventUpdate, List<Feeling>>(opinion.RelatedUpdate.RootNode, new List<Feeling>() { this }));
			}
			else
			{
				matchingEvent.Item2.Add(this);
			}
		}
	}

	/// <summary>
	/// Operation is fixed at AddFractionOfBase, and Amount is recomputed on each read from the
	/// impact's scaling.
	/// </summary>
	class FeelingModifierImpact : IFeelingModifier, ITextElement
	{
		[NotNull]
		ModifierImpact ModifierImpact;
		public FeelingModifierImpact(ModifierImpact modifierImpact)
		{
			this.ModifierImpact = modifierImpact;
		}
		public FeelingModifierOperation Operation
		{
			get { return FeelingModifierOperation.AddFractionOfBase; }
		}
		public float Amount
		{
			get { return ModifierImpact.GetModifierScaling(ModifierImpact.Impact); }
		}
		public LazyText SubText
		{
			get { return ModifierImpact.SubText; }
		}
		public string Text
		{
			get { return ModifierImpact.Text; }
		}
		public IImage Image
		{
			get { return ModifierImpact.Image; }
		}
		public object ContextObject
		{
			get { return ModifierImpact.ContextObject; }
		}
	}

	/// <summary>
	/// All values come once through the constructor, so unlike FeelingModifierImpact this type can
	/// carry Multiply.
	/// </summary>
	class SimpleModifierImpact : IFeelingModifier, ITextElement
	{
		public FeelingModifierOperation Operation
		{
			get;
			private set;
		}
		public float Amount
		{
			get;
			private set;
		}
		public LazyText SubText
		{
			get;
			private set;
		}
		public string Text
		{
			get;
			private set;
		}
		public IImage Image
		{
			get;
			private set;
		}
		public object ContextObject
		{
			get;
			private set;
		}
		public SimpleModifierImpact(FeelingModifierOperation operation, float amount, LazyText subText, string text, IImage image, object contextObject)
		{
			Operation = operation;
			Amount = amount;
			SubText = subText;
			Text = text;
			Image = image;
			ContextObject = contextObject;
		}
	}
}
