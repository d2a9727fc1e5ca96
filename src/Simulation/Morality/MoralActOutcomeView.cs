/*
 * Exposes a moral act outcome to the view layer. The static text elements forward to the
 * like-named elements on MoralRule, and AppendIcon repeats one of them once per point of strength.
 * The instance properties cast the model to MoralActOutcome and wrap its characters in views from
 * the view manager.
 */
#region Using Directives

using System;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
	/// <summary>
	/// Indication that opinion between characters changed.
	/// </summary>
	public class MoralActOutcomeView : ViewBase
	{
		#region --- Static Area ---

		/// <summary>
		/// Each element forwards to MoralRule, so text built here and text built from MoralRule
		/// show the same icons.
		/// </summary>
		public static SimpleTextElement ThouShaltNotElement { get { return MoralRule.ThouShaltNotElement; } }

		public static SimpleTextElement ThouShaltNotMitigatedElement { get { return MoralRule.ThouShaltNotMitigatedElement; } }

		public static SimpleTextElement CrimeElement { get { return MoralRule.CrimeElement; } }

		public static SimpleTextElement CrimeMitigatedElement { get { return MoralRule.CrimeMitigatedElement; } }

		public static SimpleTextElement ThouShaltElement { get { return MoralRule.ThouShaltElement; } }

		public static SimpleTextElement ThouShaltMitigatedElement { get { return MoralRule.ThouShaltMitigatedElement; } }

		public static SimpleTextElement FavourElement { get { return MoralRule.FavourElement; } }

		public static SimpleTextElement FavourMitigatedElement { get { return MoralRule.FavourMitigatedElement; } }
		public static SimpleTextElement BalanceElement { get { return MoralRule.BalanceElement; } }

		/// <summary>
		/// Append a few repeating icons to the text element that represents the moral weight of a moral act.
		/// </summary>
		public static void AppendIcon( LazyText text, MoralActType actType, int strength = 1 )
		{
			// Sign is dropped, so strengths of -3 and 3 both append three icons, while zero
			// appends none.
			strength = Math.Abs( strength );
			for ( int i = 0; i < strength; i++ )
			{
				if ( actType == MoralActType.Crime )
				{
					text.Append( CrimeElement );
				}
				else if ( actType == MoralActType.Favour )
				{
					text.Append( FavourElement );
				}
				else if ( actType == MoralActType.ThouShalt )
				{
					text.Append( ThouShaltElement );
				}
				else
				{
					// Any act type other than Crime, Favour and ThouShalt, ThouShaltNot included,
					// gets the ThouShaltNot icon.
					text.Append( ThouShaltNotElement );
				}
			}
		}

		#endregion --- Static Area ---

		#region --- Instance Area ---

		internal MoralActOutcome MoralActOutcome
		{
			// If Model is not a MoralActOutcome, this cast throws an InvalidCastException.
			get { return (MoralActOutcome)Model; }
		}

		public CharacterView Actor
		{
			// Each read asks the view manager for the view again; nothing is kept on this object.
			get { return Game.ViewManager.GetView<CharacterView>( MoralActOutcome.Actor ); }
		}

		public CharacterView TargetCharacter
		{
			get { return Game.ViewManager.GetView<CharacterView>( MoralActOutcome.TargetCharacter ); }
		}

		public MoralActType ActType
		{
			get { return MoralActOutcome.ActType; }
		}

		public int InitialStrength
		{
			get { return MoralActOutcome.Strength; }
		}

		public LazyText Analysis
		{
			// GetAnalysis runs on every read; the result is not cached here.
			get { return MoralActOutcome.GetAnalysis(); }
		}

		#endregion --- Instance Area ---
	}
}
