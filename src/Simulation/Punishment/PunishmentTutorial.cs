/*
 * Turns the justice system on and off as one tutorial stage that follows the morality stage.
 * InitializeExt records the dependency and a Security-role advisor update. EnableFeatures then
 * gives the charging and punishment domains their player action factories and grafts charging,
 * punishment, execution, exile, torture and fining decision nodes into the member, ruling-member,
 * noble, ruler and leader AI trees. DisableFeatures undoes each registration by type, so the two
 * methods must stay in step: anything added in one needs a matching removal in the other, on the
 * same tree or subtree.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Punishment
{
    using DomainComponentModel;
    using System.Reflection;

    using Engine.Punishment;
    using Engine.Punishment.Actions;
    using Engine.Punishment.AI;

    using Simulation.Morality;
    using Simulation.Morality.Charging;
    using Simulation.Morality.Charging.AI;
    using Simulation.Morality.Charging.Actions;
    using AdvisorTutorial;

    /// <summary>
    /// Orders this stage after MoralityTutorial, whose charging domain and types EnableFeatures
    /// builds on; InitializeExt repeats the link as an explicit dependency.
    /// </summary>
    [After(typeof(MoralityTutorial))]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class PunishmentTutorial : Tutorial
    {
        protected override void InitializeExt()
        {
            AddDependency<MoralityTutorial>();

            // The advisor update is keyed by its string id and aimed at whichever advisor holds
            // the house Security role.
            AddUpdate("Punishment.TutorialUpdate1", AdvisorType.Role, Roles.HouseRole.Security);
        }

        protected override void EnableFeatures()
        {
            base.EnableFeatures();

            // Enabled
            Game.Domains.Get<ChargingDom>().AddPlayerActionFactory(new RequestJusticePlayerActionFactory(Game));
            // OfferJustice is added here and DisableFeatures removes it along with RequestJustice.
            Game.Domains.Get<ChargingDom>().AddPlayerActionFactory(new OfferJusticePlayerActionFactory(Game));

            // Ordinary and ruling members weigh charges through the member variant, while nobles,
            // rulers and leaders use the head variant; for rulers and leaders the node goes under
            // their Stability subtree rather than the root.
            Game.AI.MemberAI.AddChildNode(new ConsiderChargingSomeoneAsMember(Game));
            Game.AI.RulingMemberAI.AddChildNode(new ConsiderChargingSomeoneAsMember(Game));
            Game.AI.NobleAI.AddChildNode(new ConsiderChargingSomeoneAsHead(Game));
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerStability>().AddChildNode(new ConsiderChargingSomeoneAsHead(Game));
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderStability>().AddChildNode(new ConsiderChargingSomeoneAsHead(Game));

            Game.Domains.Get<PunishmentDom>().AddPlayerActionFactory(new PunishmentPlayerActionFactory(Game));
            // The HouseType argument tells each punishment node which kind of house it acts for,
            // so the noble root and the ruler and leader Stability subtrees each get their own
            // instance.
            Game.AI.NobleAI.AddChildNode(new ConsiderPunishingChargedCharacters(Game, HouseType.Noble));
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerStability>().AddChildNode(new ConsiderPunishingChargedCharacters(Game, HouseType.Ruling));
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderStability>().AddChildNode(new ConsiderPunishingChargedCharacters(Game, HouseType.Leading));
            // Rulers and leaders both get execution and exile under Aggression and torture under
            // Personal; fining is added only to the leader Aggression subtree, and DisableFeatures
            // removes it only there.
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerAggression>().AddChildNode(new AI.ConsiderExecutingSomeone(Game));
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerAggression>().AddChildNode(new AI.ConsiderExilingSomeone(Game));
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerPersonal>().AddChildNode(new AI.ConsiderTorturingSomeone(Game));
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderAggression>().AddChildNode(new AI.ConsiderExecutingSomeone(Game));
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderAggression>().AddChildNode(new AI.ConsiderExilingSomeone(Game));
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderPersonal>().AddChildNode(new AI.ConsiderTorturingSomeone(Game));
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderAggression>().AddChildNode(new AI.ConsiderFiningSomeone(Game));


        }

        protected override void DisableFeatures()
        {
            base.DisableFeatures();

            // Disabled
            Game.Domains.Get<ChargingDom>().RemovePlayerActionFactory<RequestJusticePlayerActionFactory>();
            Game.Domains.Get<ChargingDom>().RemovePlayerActionFactory<OfferJusticePlayerActionFactory>();

            // Removal goes by node type on the same tree or subtree used in EnableFeatures; a node
            // moved to a different subtree there must be moved here too, or this removal will not
            // reach it.
            Game.AI.MemberAI.Remove<ConsiderChargingSomeoneAsMember>();
            Game.AI.RulingMemberAI.Remove<ConsiderChargingSomeoneAsMember>();
            Game.AI.NobleAI.Remove<ConsiderChargingSomeoneAsHead>();
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerStability>().Remove<ConsiderChargingSomeoneAsHead>();
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderStability>().Remove<ConsiderChargingSomeoneAsHead>();

            Game.Domains.Get<PunishmentDom>().RemovePlayerActionFactory<PunishmentPlayerActionFactory>();
            Game.AI.NobleAI.Remove<ConsiderPunishingChargedCharacters>();
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerStability>().Remove<ConsiderPunishingChargedCharacters>();
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderStability>().Remove<ConsiderPunishingChargedCharacters>();
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerAggression>().Remove<AI.ConsiderExecutingSomeone>();
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerAggression>().Remove<AI.ConsiderExilingSomeone>();
            Game.AI.RulerAI.Get<Engine.AI.Common.RulerPersonal>().Remove<AI.ConsiderTorturingSomeone>();
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderAggression>().Remove<AI.ConsiderExecutingSomeone>();
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderAggression>().Remove<AI.ConsiderExilingSomeone>();
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderPersonal>().Remove<AI.ConsiderTorturingSomeone>();
            Game.AI.LeaderAI.Get<Engine.AI.Common.LeaderAggression>().Remove<AI.ConsiderFiningSomeone>();

        }
    }
}
