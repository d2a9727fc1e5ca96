/*
 * Builds readable breakdowns of how the negotiation analyzer scores trades, demands and outright
 * accepts or refusals between two characters, either as text returned to the caller or as debug
 * log lines. Each GetLog* builder adds up the negotiables' accept, refuse and threat values for
 * each character, adds the other side's value scaled by the analyzer's relationship multiplier,
 * and appends the factor visualizations that the negotiables supply. GetLogResult picks which
 * builder describes a chosen outcome, and GetAnalysis combines that with a listing of every
 * candidate request, counter-request and threat. Each DebugLog* wrapper builds the same text only
 * when debug logging is enabled, strips angle-bracket markup and disposes the text.
 * AddTradeVisualization fills an event update with a utility total and a merged, rounded list of
 * accept factors measured against the player character.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
	/// <summary>
	/// Keeps no per-call state beyond the game and negotiation domain references, so one instance
	/// can describe any requester/responder pair. Every text it returns is a fresh one from
	/// LazyText.Get.
	/// </summary>
	internal class NegotiationVisualizer
	{
		/// <summary>
		/// Used for the domain lookup, for the player character in the trade visualization and for
		/// the debug-mode check.
		/// </summary>
		private readonly Game Game;

		/// <summary>
		/// All scoring calls go through its Analyzer, and AppendTradeFactorData also calls its
		/// MaskResetter.
		/// </summary>
		private readonly NegotiationDom NegotiationDom;

        /// <summary>
        /// Shared by all instances. The DebugLog methods check IsDebugEnabled before building any
        /// text, so no text is built while debug logging is off.
        /// </summary>
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NegotiationVisualizer));

        public NegotiationVisualizer(Game game)
		{
			Game = game;
			// The lookup happens once, here, so the negotiation domain must already be registered
			// on Game.Domains when the visualizer is constructed.
			NegotiationDom = Game.Domains.Get<NegotiationDom>();
		}

		/// <summary>
		/// Produces the full report for one pair. It starts with the analyzer's chosen trade or
		/// demand, rendered through GetLogResult. Three headed sections then list every candidate
		/// with both characters' raw values. Unlike the GetLog* builders, these sections apply no
		/// relationship weighting.
		/// </summary>
		public LazyText GetAnalysis(Character requester, Character responder)
		{
			LazyText text = LazyText.Get();

			// Log winning choice as the main result.
			NegotiationDom.Analyzer.FindTradeOrDemand(requester, responder, out var winningRequest, out var winningResponseOrThreat, out var responseType, out var requesterOutcome);
			// The four out values are passed straight through, so the headline uses the same
			// branch selection as any other GetLogResult call.
			text.Append(GetLogResult(requester, responder, winningRequest, winningResponseOrThreat, responseType, requesterOutcome));

			// Log all valid requests and their expected responses.
			using (PooledList<Negotiable> requests = NegotiationDom.Analyzer.GetRequests(requester, responder, responder.IsPlayerCharacter(), false))
			{
				// The three pooled lists sit in nested using blocks so each is released when the
				// report is done, even if formatting throws. The text itself is not in a using
				// block, because it is handed back to the caller.
				using (PooledList<Negotiable> responses = NegotiationDom.Analyzer.GetResponses(requester, responder))
				{
					using (PooledList<Negotiable> threats = NegotiationDom.Analyzer.GetThreats(requester, responder))
					{
						// Analyze Requests
						text
							.Append(Environment.NewLine)
							.Append(Environment.NewLine)
							.Append(Environment.NewLine)
							.Append("Requests by ", requester)
							.Append(Environment.NewLine + "--------------------------------------------------------------------------------");

						// Each request gets a block per character. Accept is always printed, while
						// Favour Increment and Refuse appear only when non-zero. For example,
						// accept 12, favour 0 and refuse -3 for the requester shows the Accept and
						// Refuse lines but no favour block.
						for (int i = 0; i < requests.Count; i++)
						{
							text.Append(Environment.NewLine);
							// The entry heading shows the negotiable followed by its
							// NegotiableType name in parentheses.
							text.Append(Environment.NewLine, requests[i], " (", requests[i].NegotiableType.EnumToString(), ")");
							text.Append(Environment.NewLine + "[", requester, "]");
							text.Append(Environment.NewLine + "....Accept: ", requests[i].GetAcceptValue(requester));
							text.Append(Environment.NewLine);
							requests[i].AppendAcceptValueVisualization(requester, text, TextContext.Default, true);
							if (requests[i].GetFavourIncrementValue(requester) != 0)
							{
								text.Append(Environment.NewLine + "....Favour Increment: ", requests[i].GetFavourIncrementValue(requester));
								text.Append(Environment.NewLine);
								requests[i].AppendFavourValueVisualization(requester, text, TextContext.Default, true);
							}
							if (requests[i].GetRefuseValue(requester) != 0)
							{
								text.Append(Environment.NewLine + "....Refuse: ", requests[i].GetRefuseValue(requester));
								text.Append(Environment.NewLine);
								requests[i].AppendRefuseValueVisualization(requester, text, TextContext.Default);
							}
							text.Append(Environment.NewLine + "[", responder, "]");
							text.Append(Environment.NewLine + "....Accept: ", requests[i].GetAcceptValue(responder));
							text.Append(Environment.NewLine);
							requests[i].AppendAcceptValueVisualization(responder, text, TextContext.Default, true);
							if (requests[i].GetFavourIncrementValue(responder) != 0)
							{
								text.Append(Environment.NewLine + "....Favour Increment: ", requests[i].GetFavourIncrementValue(responder));
								text.Append(Environment.NewLine);
								requests[i].AppendFavourValueVisualization(responder, text, TextContext.Default, true);
							}
							if (requests[i].GetRefuseValue(responder) != 0)
							{
								text.Append(Environment.NewLine + "....Refuse: ", requests[i].GetRefuseValue(responder));
								text.Append(Environment.NewLine);
								requests[i].AppendRefuseValueVisualization(responder, text, TextContext.Default);
							}
						}

						// Analyze Responses
						text
							.Append(Environment.NewLine)
							.Append(Environment.NewLine)
							.Append(Environment.NewLine)
							.Append("Counter-Requests by ", responder)
							.Append(Environment.NewLine + "--------------------------------------------------------------------------------");

						// Counter-requests use the same layout as requests, except that no favour
						// increment is reported for them.
						for (int i = 0; i < responses.Count; i++)
						{
							text.Append(Environment.NewLine);
							text.Append(Environment.NewLine, responses[i], " (", responses[i].NegotiableType.EnumToString(), ")");
							text.Append(Environment.NewLine + "[", requester, "]");
							text.Append(Environment.NewLine + "....Accept: ", responses[i].GetAcceptValue(requester));
							text.Append(Environment.NewLine);
							responses[i].AppendAcceptValueVisualization(requester, text, TextContext.Default, true);
							if (responses[i].GetRefuseValue(requester) != 0)
							{
								text.Append(Environment.NewLine + "....Refuse: ", responses[i].GetRefuseValue(requester));
								text.Append(Environment.NewLine);
								responses[i].AppendRefuseValueVisualization(requester, text, TextContext.Default);
							}

							text.Append(Environment.NewLine + "[", responder, "]");
							text.Append(Environment.NewLine + "....Accept: ", responses[i].GetAcceptValue(responder));
							text.Append(Environment.NewLine);
							responses[i].AppendAcceptValueVisualization(responder, text, TextContext.Default, true);
							if (responses[i].GetRefuseValue(responder) != 0)
							{
								text.Append(Environment.NewLine + "....Refuse: ", responses[i].GetRefuseValue(responder));
								text.Append(Environment.NewLine);
								responses[i].AppendRefuseValueVisualization(responder, text, TextContext.Default);
							}
						}

						// Analyze Threats
						text
							.Append(Environment.NewLine)
							.Append(Environment.NewLine)
							.Append(Environment.NewLine)
							.Append("Threats by ", requester)
							.Append(Environment.NewLine + "--------------------------------------------------------------------------------");

						// For threats, the requester's Make and Do lines are always printed. On
						// the responder's side the Make line is skipped when it is zero, but the
						// Do line is always printed.
						for (int i = 0; i < threats.Count; i++)
						{
							text.Append(Environment.NewLine);
							text.Append(Environment.NewLine, threats[i], " (", threats[i].NegotiableType.EnumToString(), ")");
							text.Append(Environment.NewLine + "[", requester, "]");
							text.Append(Environment.NewLine + "....Make: ", threats[i].GetMakeThreatValue(requester));
							text.Append(Environment.NewLine);
							threats[i].AppendMakeThreatValueVisualization(requester, text, TextContext.Default);
							text.Append(Environment.NewLine + "....Do: ", threats[i].GetDoThreatValue(requester));
							text.Append(Environment.NewLine);
							threats[i].AppendDoThreatValueVisualization(requester, text, TextContext.Default);
							text.Append(Environment.NewLine + "[", responder, "]");
							if (threats[i].GetMakeThreatValue(responder) != 0)
							{
								text.Append(Environment.NewLine + "....Make: ", threats[i].GetMakeThreatValue(responder));
								text.Append(Environment.NewLine);
								threats[i].AppendMakeThreatValueVisualization(responder, text, TextContext.Default);
							}
							text.Append(Environment.NewLine + "....Do: ", threats[i].GetDoThreatValue(responder));
							text.Append(Environment.NewLine);
							threats[i].AppendDoThreatValueVisualization(responder, text, TextContext.Default);
						}
					}
				}
			}

			// The text is returned undisposed; the DebugLog wrappers show the pattern of disposing
			// such text after use.
			return text;
		}

		/// <summary>
		/// Builds GetLogResult's text only when debug logging is enabled, then strips every
		/// angle-bracket tag before logging. The lazy match stops at the first closing bracket, and
		/// (.|\n) lets a tag span line breaks. The other DebugLog* wrappers follow the same pattern
		/// for their own builders.
		/// </summary>
		public void DebugLogResult(Character requester, Character responder, Negotiable request, Negotiable responseOrThreat, ResponseType responseType, ExpectedResponseOutcome outcome)
		{
			if (Log.IsDebugEnabled)
			{
				using (LazyText text = GetLogResult(requester, responder, request, responseOrThreat, responseType, outcome))
				{
					Log.Debug(Regex.Replace(text.ToString(), "<(.|\\n)*?>", string.Empty));
				}
			}
		}

		/// <summary>
		/// Chooses the description from which arguments are set. No request means nothing viable
		/// was found. A request with no second negotiable is an outright accept or refusal, decided
		/// by responseType. A Response partner makes it a trade, decided by outcome. Any other
		/// partner is treated as a threat, making it a demand decided by responseType.
		/// </summary>
		public LazyText GetLogResult(Character requester, Character responder, Negotiable request, Negotiable responseOrThreat, ResponseType responseType, ExpectedResponseOutcome outcome)
		{
			if (request == null)
			{
				return LazyText.Get("No viable trade or demand found!");
			}
			if (responseOrThreat == null)
			{
				if (responseType == ResponseType.Accept)
				{
					return GetLogAccept(requester, responder, request, "Found request that will be accepted:");
				}
				return GetLogRefuse(requester, responder, request, "Found request that will be rejected to my advantage:");
			}
			// For trades only the outcome argument matters. For example, outcome Accept with
			// responseType Refuse still yields the win-win trade description.
			if (responseOrThreat.NegotiableType == NegotiableType.Response)
			{
				if (outcome == ExpectedResponseOutcome.Accept)
				{
					return GetLogTradeAccepted(requester, responder, request, responseOrThreat, "Found win-win request / response pair:");
				}
				return GetLogTradeRefused(requester, responder, request, responseOrThreat, "Found request / response pair that I will reject:");
			}
			// Reaching this point means the second negotiable is not a Response, so it is passed
			// as the threat argument of the demand builders.
			if (responseType == ResponseType.Accept)
			{
				return GetLogDemandAccepted(requester, responder, request, responseOrThreat, "Found demand that will be accepted:");
			}
			return GetLogDemandRefused(requester, responder, request, responseOrThreat, "Found demand that will be rejected to my advantage:");
		}

		public void DebugLogDemandAccepted(Character requester, Character responder, Negotiable request, Negotiable threat, string message)
		{
			if (Log.IsDebugEnabled)
			{
				using (LazyText text = GetLogDemandAccepted(requester, responder, request, threat, message))
				{
					Log.Debug(Regex.Replace(text.ToString(), "<(.|\\n)*?>", string.Empty));
				}
			}
		}

		/// <summary>
		/// Scores an accepted demand as the request's accept value plus the threat's Make value;
		/// the threat's Do value is not included here. Each total adds the other character's raw
		/// value scaled by the multiplier for that direction. For example, R = 10, P = -4 and a
		/// requester multiplier of 0.5 give totalAccept = 10 + 0.5 × -4 = 8.
		/// </summary>
		public LazyText GetLogDemandAccepted(Character requester, Character responder, Negotiable request, Negotiable threat, string message)
		{
			LazyText text = LazyText.Get();
			float requestAcceptValueR = request.GetAcceptValue(requester) + threat.GetMakeThreatValue(requester);
			float requestAcceptValueP = request.GetAcceptValue(responder) + threat.GetMakeThreatValue(responder);
			// The multiplier is fetched separately for each direction with the arguments swapped,
			// so the two totals can weight the other side differently.
			float totalAccept = requestAcceptValueR + NegotiationDom.Analyzer.GetRelationshipMultiplier(requester, responder) * requestAcceptValueP;
			float totalOtherAccept = requestAcceptValueP + NegotiationDom.Analyzer.GetRelationshipMultiplier(responder, requester) * requestAcceptValueR;

			text.Append("----------------------------------------------------------------------------------------");
			text.Append(Environment.NewLine, message, " (Demand Accepted)");

			text.Append(Environment.NewLine);
			// Each character's block opens with its weighted total, followed by the description
			// and the runtime type names of request and threat.
			text.Append(totalAccept, 0);
			text.Append("  ", requester, " demands ", request, ", threatening to ", threat).Append(" (", request.GetType().Name, "+", threat.GetType().Name, ")");

			text.Append(Environment.NewLine);
			request.AppendAcceptValueVisualization(requester, text, TextContext.Default, true);
			text.Append(Environment.NewLine);
			threat.AppendMakeThreatValueVisualization(requester, text, TextContext.Default);
			// Adds a line only for the part of the total that came from the relationship term.
			// With the numbers above it prints -2, labelled with the responder.
			RelationshipFactorVisualize(text, responder, requestAcceptValueR, totalAccept, totalOtherAccept);

			text.Append(Environment.NewLine);
			text.Append(totalOtherAccept, 0);
			text.Append("  ", responder, " accepts");

			text.Append(Environment.NewLine);
			request.AppendAcceptValueVisualization(responder, text, TextContext.Default, true);
			text.Append(Environment.NewLine);
			threat.AppendMakeThreatValueVisualization(responder, text, TextContext.Default);
			// The responder block mirrors the requester block with the roles swapped, so its
			// relationship line names the requester.
			RelationshipFactorVisualize(text, requester, requestAcceptValueP, totalOtherAccept, totalAccept);
			text.Append(Environment.NewLine);
			text.Append("----------------------------------------------------------------------------------------");
			return text;
		}

		public void DebugLogDemandRefused(Character requester, Character responder, Negotiable request, Negotiable threat, string message)
		{
			if (Log.IsDebugEnabled)
			{
				using (LazyText text = GetLogDemandRefused(requester, responder, request, threat, message))
				{
					Log.Debug(Regex.Replace(text.ToString(), "<(.|\\n)*?>", string.Empty));
				}
			}
		}

		/// <summary>
		/// Debug counterpart of the accepted demand, built from refuse values instead of accept
		/// values.
		/// </summary>
		public LazyText GetLogDemandRefused(Character requester, Character responder, Negotiable request, Negotiable threat, string message)
		{
			LazyText text = LazyText.Get();
			// Unlike the accepted demand, this adds the threat's Do value on top of its Make
			// value. The threat's Do value therefore counts only in the refused case, and both
			// Make and Do breakdowns are listed.
			float requestRefuseValueR = request.GetRefuseValue(requester) + threat.GetMakeThreatValue(requester) + threat.GetDoThreatValue(requester);
			float requestRefuseValueP = request.GetRefuseValue(responder) + threat.GetMakeThreatValue(responder) + threat.GetDoThreatValue(responder);
			float totalRefuse = requestRefuseValueR + NegotiationDom.Analyzer.GetRelationshipMultiplier(requester, responder) * requestRefuseValueP;
			float totalOtherRefuse = requestRefuseValueP + NegotiationDom.Analyzer.GetRelationshipMultiplier(responder, requester) * requestRefuseValueR;
			
			text.Append("----------------------------------------------------------------------------------------");
			text.Append(Environment.NewLine, message, " (Demand Refused)");

			text.Append(Environment.NewLine);
			text.Append(totalRefuse, 0);
			text.Append("  ", requester, " demanded ", request, ", threatening to ", threat).Append(" (", request.GetType().Name, "+", threat.GetType().Name, ")");

			text.Append(Environment.NewLine);
			request.AppendRefuseValueVisualization(requester, text, TextContext.Default);
			text.Append(Environment.NewLine);
			threat.AppendMakeThreatValueVisualization(requester, text, TextContext.Default);
			text.Append(Environment.NewLine);
			threat.AppendDoThreatValueVisualization(requester, text, TextContext.Default);

			RelationshipFactorVisualize(text, responder, requestRefuseValueR, totalRefuse, totalOtherRefuse);

			text.Append(Environment.NewLine);
			text.Append(totalOtherRefuse, 0);
			text.Append("  ", responder, " refused");

			text.Append(Environment.NewLine);
			request.AppendRefuseValueVisualization(responder, text, TextContext.Default);
			text.Append(Environment.NewLine);
			threat.AppendMakeThreatValueVisualization(responder, text, TextContext.Default);
			text.Append(Environment.NewLine);
			threat.AppendDoThreatValueVisualization(responder, text, TextContext.Default);
			RelationshipFactorVisualize(text, requester, requestRefuseValueP, totalOtherRefuse, totalRefuse);
			text.Append(Environment.NewLine);
			text.Append("----------------------------------------------------------------------------------------");
			return text;
		}

		public void DebugLogTradeAccepted(Character requester, Character responder, Negotiable opener, Negotiable response, string message)
		{
			if (Log.IsDebugEnabled)
			{
				using (LazyText text = GetLogTradeAccepted(requester, responder, opener, response, message))
				{
					Log.Debug(Regex.Replace(text.ToString(), "<(.|\\n)*?>", string.Empty));
				}
			}
		}

		/// <summary>
		/// Sums the opener's and the response's accept values for each character, then weights them
		/// as the demand builders do.
		/// </summary>
		public LazyText GetLogTradeAccepted(Character requester, Character responder, Negotiable opener, Negotiable response, string message)
		{
			LazyText text = LazyText.Get();
			float openerAcceptValueR = opener.GetAcceptValue(requester) + response.GetAcceptValue(requester);
			float openerAcceptValueP = opener.GetAcceptValue(responder) + response.GetAcceptValue(responder);
			float totalAccept = openerAcceptValueR + NegotiationDom.Analyzer.GetRelationshipMultiplier(requester, responder) * openerAcceptValueP;
			float totalOtherAccept = openerAcceptValueP + NegotiationDom.Analyzer.GetRelationshipMultiplier(responder, requester) * openerAcceptValueR;

			text.Append("----------------------------------------------------------------------------------------");
			text.Append(Environment.NewLine, message, " (Trade Accepted)");

			text.Append(Environment.NewLine);
			text.Append(totalAccept, 0);
			// The verb depends on the opener's actor. When the requester is the actor it reads as
			// an offer; otherwise it reads as asking for the opener.
			text.Append("  ", requester, (opener.Actor == requester) ? " offers " : " asks for ", opener).Append(" (", opener.GetType().Name, ")");

			text.Append(Environment.NewLine);
			opener.AppendAcceptValueVisualization(requester, text, TextContext.Default, true);
			text.Append(Environment.NewLine);
			response.AppendAcceptValueVisualization(requester, text, TextContext.Default, true);
			RelationshipFactorVisualize(text, responder, openerAcceptValueR, totalAccept, totalOtherAccept);

			text.Append(Environment.NewLine);
			text.Append(totalOtherAccept, 0);
			text.Append("  ", responder, " wants ", response).Append(" (", response.GetType().Name, ")");

			text.Append(Environment.NewLine);
			opener.AppendAcceptValueVisualization(responder, text, TextContext.Default, true);
			text.Append(Environment.NewLine);
			response.AppendAcceptValueVisualization(responder, text, TextContext.Default, true);
			RelationshipFactorVisualize(text, requester, openerAcceptValueP, totalOtherAccept, totalAccept);
			text.Append(Environment.NewLine);
			text.Append("----------------------------------------------------------------------------------------");
			return text;
		}

		public void DebugLogTradeRefused(Character requester, Character responder, Negotiable opener, Negotiable response, string message)
		{
			if (Log.IsDebugEnabled)
			{
				using (LazyText text = GetLogTradeRefused(requester, responder, opener, response, message))
				{
					Log.Debug(Regex.Replace(text.ToString(), "<(.|\\n)*?>", string.Empty));
				}
			}
		}

		/// <summary>
		/// Same layout as the accepted trade, but built from refuse values of opener and response,
		/// with past-tense wording.
		/// </summary>
		public LazyText GetLogTradeRefused(Character requester, Character responder, Negotiable opener, Negotiable response, string message)
		{
			LazyText text = LazyText.Get();
			float openerRefuseValueR = opener.GetRefuseValue(requester) + response.GetRefuseValue(requester);
			float openerRefuseValueP = opener.GetRefuseValue(responder) + response.GetRefuseValue(responder);
			float totalRefuse = openerRefuseValueR + NegotiationDom.Analyzer.GetRelationshipMultiplier(requester, responder) * openerRefuseValueP;
			float totalOtherRefuse = openerRefuseValueP + NegotiationDom.Analyzer.GetRelationshipMultiplier(responder, requester) * openerRefuseValueR;

			text.Append("----------------------------------------------------------------------------------------");
			text.Append(Environment.NewLine, message, " (Trade Refused)");

			text.Append(Environment.NewLine);
			text.Append(totalRefuse, 0);
			text.Append("  ", requester, (opener.Actor == requester) ? " offered " : " asked for ", opener).Append(" (", opener.GetType().Name, ")");

			text.Append(Environment.NewLine);
			opener.AppendRefuseValueVisualization(requester, text, TextContext.Default);
			text.Append(Environment.NewLine);
			response.AppendRefuseValueVisualization(requester, text, TextContext.Default);
			RelationshipFactorVisualize(text, responder, openerRefuseValueR, totalRefuse, totalOtherRefuse);

			text.Append(Environment.NewLine);
			text.Append(totalOtherRefuse, 0);
			text.Append("  ", responder, " wanted ", response).Append(" (", response.GetType().Name, ")");

			text.Append(Environment.NewLine);
			opener.AppendRefuseValueVisualization(responder, text, TextContext.Default);
			text.Append(Environment.NewLine);
			response.AppendRefuseValueVisualization(responder, text, TextContext.Default);
			RelationshipFactorVisualize(text, requester, openerRefuseValueP, totalOtherRefuse, totalRefuse);
			text.Append(Environment.NewLine);
			text.Append("----------------------------------------------------------------------------------------");
			return text;
		}

		public void DebugLogAccept(Character requester, Character responder, Negotiable opener, string message)
		{
			if (Log.IsDebugEnabled)
			{
				using (LazyText text = GetLogAccept(requester, responder, opener, message))
				{
					Log.Debug(Regex.Replace(text.ToString(), "<(.|\\n)*?>", string.Empty));
				}
			}
		}

		/// <summary>
		/// Single-negotiable case: the totals use only the opener's accept value. The factor lines
		/// come from AppendAcceptOutrightValueVisualization rather than the accept visualization
		/// used for trades and demands.
		/// </summary>
		public LazyText GetLogAccept(Character requester, Character responder, Negotiable opener, string message)
		{
			LazyText text = LazyText.Get();
			float openerAcceptValueR = opener.GetAcceptValue(requester);
			float openerAcceptValueP = opener.GetAcceptValue(responder);
			float totalAccept = openerAcceptValueR + NegotiationDom.Analyzer.GetRelationshipMultiplier(requester, responder) * openerAcceptValueP;
			float totalOtherAccept = openerAcceptValueP + NegotiationDom.Analyzer.GetRelationshipMultiplier(responder, requester) * openerAcceptValueR;

			text.Append("----------------------------------------------------------------------------------------");
			text.Append(Environment.NewLine, message, " (Outright Accepted)");

			text.Append(Environment.NewLine);
			text.Append(totalAccept, 0);
			text.Append("  ", requester, (opener.Actor == requester) ? " offers " : " requests ", opener).Append(" (", opener.GetType().Name, ")");

			text.Append(Environment.NewLine);
			opener.AppendAcceptOutrightValueVisualization(requester, text, TextContext.Default, true);
			RelationshipFactorVisualize(text, responder, openerAcceptValueR, totalAccept, totalOtherAccept);

			text.Append(Environment.NewLine);
			text.Append(totalOtherAccept, 0);
			text.Append("  ", responder, " accepts");

			text.Append(Environment.NewLine);
			opener.AppendAcceptOutrightValueVisualization(responder, text, TextContext.Default, true);
			RelationshipFactorVisualize(text, requester, openerAcceptValueP, totalOtherAccept, totalAccept);
			text.Append(Environment.NewLine);
			text.Append("----------------------------------------------------------------------------------------");
			return text;
		}

		public void DebugLogRefuse(Character requester, Character responder, Negotiable opener, string message)
		{
			if (Log.IsDebugEnabled)
			{
				using (LazyText text = GetLogRefuse(requester, responder, opener, message))
				{
					Log.Debug(Regex.Replace(text.ToString(), "<(.|\\n)*?>", string.Empty));
				}
			}
		}

		/// <summary>
		/// Refusal counterpart of GetLogAccept, using refuse values and the ordinary refuse
		/// visualization for both characters.
		/// </summary>
		public LazyText GetLogRefuse(Character requester, Character responder, Negotiable opener, string message)
		{
			LazyText text = LazyText.Get();
			float openerRefuseValueR = opener.GetRefuseValue(requester);
			float openerRefuseValueP = opener.GetRefuseValue(responder);
			float totalRefuse = openerRefuseValueR + NegotiationDom.Analyzer.GetRelationshipMultiplier(requester, responder) * openerRefuseValueP;
			float totalOtherRefuse = openerRefuseValueP + NegotiationDom.Analyzer.GetRelationshipMultiplier(responder, requester) * openerRefuseValueR;

			text.Append("----------------------------------------------------------------------------------------");
			text.Append(Environment.NewLine, message, " (Outright Refusal)");

			text.Append(Environment.NewLine);
			text.Append(totalRefuse, 0);
			text.Append("  ", requester, (opener.Actor == requester) ? " offered " : " requested ", opener).Append(" (", opener.GetType().Name, ")");

			text.Append(Environment.NewLine);
			opener.AppendRefuseValueVisualization(requester, text, TextContext.Default);
			RelationshipFactorVisualize(text, responder, openerRefuseValueR, totalRefuse, totalOtherRefuse);

			text.Append(Environment.NewLine);
			text.Append(totalOtherRefuse, 0);
			text.Append("  ", responder, " refuses");

			text.Append(Environment.NewLine);
			opener.AppendRefuseValueVisualization(responder, text, TextContext.Default);
			RelationshipFactorVisualize(text, requester, openerRefuseValueP, totalOtherRefuse, totalRefuse);
			text.Append(Environment.NewLine);
			text.Append("----------------------------------------------------------------------------------------");
			return text;
		}

		public void DebugLogIncompatibility(Character requester, Character responder, Negotiable opener, Negotiable responseOrThreat)
		{
			if (Log.IsDebugEnabled)
			{
				using (LazyText text = GetLogIncompatibility(requester, responder, opener, responseOrThreat))
				{
					Log.Debug(Regex.Replace(text.ToString(), "<(.|\\n)*?>", string.Empty));
				}
			}
		}

		/// <summary>
		/// Prints no scores, only the two negotiables and their runtime type names. Both arguments
		/// are dereferenced, so neither may be null. The responder's verb depends on whether the
		/// second negotiable is a Response or is treated as a threat.
		/// </summary>
		public LazyText GetLogIncompatibility(Character requester, Character responder, Negotiable opener, Negotiable responseOrThreat)
		{
			LazyText text = LazyText.Get();

			text.Append("----------------------------------------------------------------------------------------");
			text.Append(Environment.NewLine, "INCOMPATIBLE TRADE OR DEMAND");

			text.Append(Environment.NewLine, requester, (opener.Actor == requester) ? " offers " : " requests ", opener).Append(" (", opener.GetType().Name, ")");
			text.Append(Environment.NewLine, responder, (responseOrThreat.NegotiableType == NegotiableType.Response) ? " wants " : " is being threatened with ", responseOrThreat).Append(" (", responseOrThreat.GetType().Name, ")");

			text.Append(Environment.NewLine);
			text.Append("----------------------------------------------------------------------------------------");
			return text;
		}

		public LazyText GetDebugDataToChoiceDescription(Character requester, Character responder, Negotiable request, Negotiable response, ResponseType responseType)
		{
			if (Game.Debug.IsDebugMode)
			{
				return null;
			}
			return null;
		}

		/// <summary>
		/// Fills an event update for a trade between character and the player character. Utility is
		/// the character's own accept value for the opener and any response, plus the player's
		/// value scaled by the character-to-player multiplier. When response is null only the
		/// opener counts. For example, own 6, player 8 and multiplier 0.25 give 6 + 2 = 8.
		/// </summary>
		public void AddTradeVisualization(EventUpdate update, Negotiable opener, Negotiable response, Character character)
		{
			// Calculate utility
			float value = opener.GetAcceptValue(character);
			float playerValue = opener.GetAcceptValue(Game.PlayerCharacter);
			if (response != null)
			{
				value += response.GetAcceptValue(character);
				playerValue += response.GetAcceptValue(Game.PlayerCharacter);
			}
			float utility = value + playerValue * NegotiationDom.Analyzer.GetRelationshipMultiplier(character, Game.PlayerCharacter);

			// Add debug description
			update.AddDescription((utility < 0) ? "ShowFactorsRelative" : "ShowFactors");
			update.SetParameter("OtherParty", character);
			// Math.Round rounds halves to even, so a utility of 2.5 is passed as 2 and 3.5 as 4.
			update.SetParameter("Utility", Math.Round(utility));
			update.SetParameter("Factors", GetTradeVisualization(opener, response, character));
		}

		/// <summary>
		/// Builds the factor column. It gathers the accept factors of the opener and any response
		/// into parallel value and label lists, and merges entries whose labels render to the same
		/// string. It then prints each merged factor whose magnitude rounds to at least 1, and ends
		/// with the relationship term.
		/// </summary>
		private LazyText GetTradeVisualization(Negotiable opener, Negotiable response, Character character)
		{
			LazyText text = LazyText.Get();

			using (PooledList<float> values = PooledList<float>.Get())
			{
				using (PooledList<LazyText> textList = PooledList<LazyText>.Get())
				{
					// stringList holds each label's rendered string, so duplicates are found by
					// comparing text rather than LazyText objects.
					using (PooledList<string> stringList = PooledList<string>.Get())
					{
						AppendTradeFactorData(opener, character, values, textList);
						if (response != null)
						{
							AppendTradeFactorData(response, character, values, textList);
						}

						// Each label is compared only with earlier labels. On a match, its value
						// is added to the first occurrence and the entry is removed from all three
						// lists. i is then stepped back so the entry that moved into index i is
						// not skipped. For example, labels A, B, A with values 3, 2, 4 end as A 7
						// and B 2.
						for (int i = 0; i < textList.Count; i++)
						{
							string label = textList[i].ToString();
							stringList.Add(label);
							// The bound Count - 1 leaves out the label just added at the end, so
							// an entry is never matched against itself.
							for (int j = 0; j < stringList.Count - 1; j++)
							{
								if (stringList[j] == label)
								{
									values[j] += values[i];
									values.RemoveAt(i);
									textList.RemoveAt(i);
									stringList.RemoveAt(i);
									i--;
									break;
								}
							}
						}

						for (int i = 0; i < textList.Count; i++)
						{
							// A row is hidden when its value rounds to zero. For example, 0.4 is
							// hidden and 0.6 shows as 1, and 0.5 is also hidden because Math.Round
							// rounds halves to even.
							if (Math.Round(Math.Abs(values[i])) > 0)
							{
								text.Append(Environment.NewLine + "<mspace=2.25em>");
								// Positive and non-positive values pass different colour
								// arguments. The signed number sits inside the mspace markup,
								// ahead of the label.
								text.AppendColorCodedSigned(values[i], 0, (values[i] > 0) ? 5 : 6);
								text.Append("</mspace>    ");
								text.Append(textList[i]);
							}
						}
					}
				}
			}

			// Get relationship factor data
			float relFactor = (opener.GetAcceptValue(Game.PlayerCharacter) + ((response != null) ? response.GetAcceptValue(Game.PlayerCharacter) : 0)) * NegotiationDom.Analyzer.GetRelationshipMultiplier(character, Game.PlayerCharacter);
			// relFactor recomputes the relationship term of AddTradeVisualization's utility: the
			// player's summed accept value times the character-to-player multiplier. It is shown
			// under the same rounding rule as the factor rows.
			if (Math.Round(Math.Abs(relFactor)) > 0)
			{
				text.Append(Environment.NewLine + "<mspace=2.25em>");
				text.AppendColorCodedSigned(relFactor, 0, (relFactor > 0) ? 5 : 6);
				text.Append("</mspace>    ");
				text.Append("Relationship with ", Game.PlayerCharacter);
			}
			return text;
		}

		/// <summary>
		/// Asks the negotiable for its accept factors as seen by character, and appends one value
		/// and one fresh label per factor. This keeps valueList and textList index-aligned, which
		/// the merge loop in GetTradeVisualization relies on.
		/// </summary>
		private void AppendTradeFactorData(Negotiable negotiable, Character character, IList<float> valueList, IList<LazyText> textList)
		{
			using (PooledList<IUtilityFactor> factorList = PooledList<IUtilityFactor>.Get())
			{
				negotiable.AppendAcceptFactors(factorList, character);
				for (int i = 0; i < factorList.Count; i++)
				{
					valueList.Add(factorList[i].GetValue(character));
					LazyText factorText = LazyText.Get();
					factorList[i].AppendName(character, factorText, TextContext.Default);
					textList.Add(factorText);
				}
				// Called once per negotiable, after every factor has been read and named and
				// before the pooled factor list is released.
				NegotiationDom.MaskResetter.Reset();
			}
		}

		/// <summary>
		/// Prints the share of a weighted total that came from the relationship term, computed as
		/// totalValue minus baseValue and labelled with the other character. Nothing is printed
		/// when that difference rounds to zero. For example, 8 - 10 = -2 prints, while 8.3 - 8 =
		/// 0.3 does not.
		/// </summary>
		private void RelationshipFactorVisualize(LazyText vis, Character other, float baseValue, float totalValue, float totalOther)
		{
			if (Math.Round(Math.Abs(totalValue - baseValue)) > 0d)
			{
				vis.Append(Environment.NewLine);
				vis.AppendColorCoded(totalValue - baseValue, 0, 8);
				vis.Append("  Relationship with ", other);
			}
		}
	}
}
